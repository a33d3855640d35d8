namespace Paint
{
    /// <summary>
    /// Orientations of the touch frame, the values of PaintPoint.PositonAngle.
    /// </summary>
    public enum PositionType
    {
        HorizonPosition = 0,
        VerticalPosition = 1,
        InvertVerticalPosition = 2,
        PortraitPosition = 3
    }
}
