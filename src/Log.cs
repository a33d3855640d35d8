/*
 * Declares an empty class named Log, which has no members.
 */
namespace Paint
{
	class Log
	{
	}
}
