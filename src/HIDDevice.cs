/*
 * Wraps one HID device path: the constructor reads vendor and product IDs from the path, opens the
 * device through HIDReset and starts a background thread that reruns HIDReset whenever reset is
 * set. While the device is valid, a chain of asynchronous reads passes each input report to
 * DataReceived, and Send writes padded output reports. A read or write failure sets reset instead
 * of throwing. Close ends the thread's loop, and the loop then disposes the handle.
 */
namespace Paint
{
	using System;
	using System.Threading;
	using System.IO;
	using Microsoft.Win32.SafeHandles;

	public abstract class HIDDevice
	{
		#region Private Data Members
		FileStream oFile;
		int nInputReportLength;
		int nOutputReportLength;
		int nFeatureReportLength;
		
		IntPtr hHandle;
		string devicePath;

		bool exists;
		bool valid;
		bool drived;
		bool reset;

		int vid;
		int pid;
		int retry;

		Thread HIDThread;

		byte[] arrInputReport;
		byte[] arrOutputReport;

		AutoResetEvent signal;
		const int MAX_RETRY = 10;
		#endregion Private Data Members

		#region Properties
		public string DevicePath
		{
			get
			{
				return devicePath;
			}
		}

		protected bool Exists
		{
			get
			{
				return exists;
			}
		}

		public bool Valid
		{
			get
			{
				return valid;
			}
		}

		protected bool Drived
		{
			get
			{
				return drived;
			}
		}

		public int VendorID
		{
			get
			{
				return vid;
			}
		}

		public int ProductID
		{
			get
			{
				return pid;
			}
		}
		#endregion Properties

		/// <summary>
		/// Create a HIDDevice with a valid devicePath
		/// </summary>
		/// <param name="path">Must be a valid HID device path, retrived
		/// via the Native.SetupDiGetDeviceInterfaceDetail() call</param>
		protected HIDDevice(string path)
		{
			devicePath = path;
			this.exists = true;
			try
			{
				// Takes the four characters after "vid_" as hex, so "vid_1a2b" gives 0x1A2B =
				// 6699; any substring or parse failure clears exists and valid.
				vid = int.Parse(path.Substring(path.IndexOf("vid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
				pid = int.Parse(path.Substring(path.IndexOf("pid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
			}
			catch (Exception)
			{
				this.exists = false;
				this.valid = false;
			}
			this.oFile = null;
			this.hHandle = System.IntPtr.Zero;
			this.arrInputReport = null;
			// Starts signaled, so the first WaitOne(100) in HIDReset returns at once;
			// ReadCompleted sets it again after a failed read.
			this.signal = new AutoResetEvent(true);
			this.retry = 0;
			HIDReset();
			HIDThread = new Thread(HIDRoutine);
			HIDThread.IsBackground = true;
			HIDThread.Start();
		}

		/// <summary>
		/// Resets the communications with the device
		/// </summary>
		void HIDReset()
		{
			this.Dispose();
			signal.WaitOne(100);
			reset = false;
			valid = false;

			hHandle = Native.CreateFile(
			    devicePath,
			    0xC0000000, // WRITE / READ
			    3,          //FILE_SHARE_READ  FILE_SHARE_WRITE,
			    IntPtr.Zero,
			    3,          //OPEN_EXISTING,
			    0x40000000, //FILE_FLAG_OVERLAPPED,
			    IntPtr.Zero
			);

			if (this.hHandle == Native.InvalidHandleValue)
			{
				// Retries accumulate across sessions, because only Reset clears the count. Below
				// MAX_RETRY, reset stays set so HIDRoutine tries again; at 10 the device stays
				// invalid.
				retry ++;
				if (retry >= MAX_RETRY)
				{
					valid = false;
					return;
				}
				else
				{
					reset = true;
					return;
				}
			}

			IntPtr pPreparsedData;
			if (!Native.HidD_GetPreparsedData(this.hHandle, out pPreparsedData))
			{
				retry ++;
				if (retry >= MAX_RETRY)
				{
					valid = false;
					return;
				}
				else
				{
					reset = true;
					return;
				}
			}

			Native.HidCaps Caps;
			Native.HidP_GetCaps(pPreparsedData, out Caps);

			nInputReportLength = Caps.InputReportByteLength;
			nOutputReportLength = Caps.OutputReportByteLength;
			nFeatureReportLength = Caps.FeatureReportByteLength;

			// Exactly one input value cap, with non-zero input and output lengths, is accepted.
			// Report ID 0x00 selects plain mode, 0xFF selects drived mode, and any other ID leaves
			// valid false.
			short nbCaps = Caps.NumberInputValueCaps;
			Native.HIDP_VALUE_CAPS[] arrValueCaps = new Native.HIDP_VALUE_CAPS[nbCaps];
			Native.HidP_GetValueCaps(Native.HIDP_REPORT_TYPE.HidP_Input, arrValueCaps, ref nbCaps, pPreparsedData);

			if (nbCaps == 1 && nInputReportLength > 0 && nOutputReportLength > 0)
			{
				if (arrValueCaps[0].ReportID == 0x00)
				{
					drived = false;
					valid = true;
				}
				if (arrValueCaps[0].ReportID == 0xFF)
				{
					drived = true;
					valid = true;
				}
			}
			else
				valid = false;
				
			if (valid)
			{
				try
				{
					// The stream does not own the handle, so Dispose closes hHandle separately;
					// asynchronous mode matches the overlapped flag passed to CreateFile.
					oFile = new FileStream(new SafeFileHandle(hHandle, false), FileAccess.ReadWrite, nInputReportLength, true);
					arrInputReport = new byte[nInputReportLength];
					arrOutputReport = new byte[nOutputReportLength];
					BeginAsyncRead();
				}
				catch(Exception)
				{
					reset = true;
				}
			}
			Native.HidD_FreePreparsedData(ref pPreparsedData);
			if (!valid)
			{
				Native.CloseHandle(hHandle);
				hHandle = System.IntPtr.Zero;
			}
		}
		
		/// <summary>
		/// Acts only when reset is set, reopening the device on this thread; otherwise it sleeps
		/// for 100 ms per pass.
		/// </summary>
		void HIDRoutine()
		{
			while (exists)
			{
				if (reset)
				{
					HIDReset();
				}
				else if (!valid)
				{
					Thread.Sleep(100);
				}
				else
				{
					Thread.Sleep(100);
				}
			}
			Dispose();
		}

		void BeginAsyncRead()
		{
			oFile.BeginRead(this.arrInputReport, 0, this.nInputReportLength, new AsyncCallback(ReadCompleted), this.arrInputReport);
		}

		void ReadCompleted(IAsyncResult iResult)
		{
			try
			{
				byte[] ar = (byte[])iResult.AsyncState;		

				oFile.EndRead(iResult);
				
				// if is not drived, the first byte has to be removed
				if (!drived)
				{
					byte[] tmp = new byte[nInputReportLength - 1];
					System.Array.Copy(ar, 1, tmp, 0, nInputReportLength - 1);
					ar = tmp;
				}
				else
				{
					// Drived reports keep the 0xFF report ID byte; the copy gives the subclass its
					// own array while the next read reuses the buffer.
					byte[] tmp = new byte[nInputReportLength];
					System.Array.Copy(ar, tmp,  nInputReportLength);
					ar = tmp;
				}

				DataReceived(ar);

				if (exists)
				{
					BeginAsyncRead();
				}
			}
			catch (Exception)
			{
				// Any failure, including one thrown by DataReceived, ends the read chain and asks
				// HIDRoutine to reopen.
				reset = true;				
				signal.Set();
			}
		}

		/// <summary>
		/// Close the IO
		/// </summary>
		void Dispose()
		{
			if(oFile != null)
			{
				oFile.Close();
				oFile = null;
			}
			if(this.hHandle != System.IntPtr.Zero)
			{
				Native.CloseHandle(this.hHandle);
				this.hHandle = System.IntPtr.Zero;
			}
			this.arrInputReport = null;
		}

		/// <summary>
		/// Close the device
		/// </summary>
		protected void Close()
		{
			// Clears the flag only; HIDRoutine exits within about 100 ms and disposes, and
			// ReadCompleted stops chaining reads.
			exists = false;
		}

		/// <summary>
		/// Reconnect to the device
		/// </summary>
		protected void Reset()
		{
			retry = 0;
			reset = true;
		}

		/// <summary>
		/// Write the synchronized Data
		/// </summary>
		void Write()
		{
			try
			{
				oFile.Write(arrOutputReport, 0, nOutputReportLength);
				oFile.Flush();
			}
			catch (Exception)
			{
				reset = true;
			}
		}
		
		/// <summary>
		/// Send Data
		/// </summary>
		public void Send(byte[] buf)
		{
			// With an output length of 9 and buf b0 b1 b2, drived mode writes FF b1 b2 followed by
			// zeros, and plain mode writes 00 b0 b1 b2 followed by zeros; a longer buf is
			// truncated.
			if (drived)
			{
				System.Array.Clear(arrOutputReport, 0, nOutputReportLength);
				System.Array.Copy(buf, 0, arrOutputReport, 0, Math.Min(buf.Length, nOutputReportLength));
				arrOutputReport[0] = 0xFF;
				Write();
			}
			else
			{
				System.Array.Clear(arrOutputReport, 0, nOutputReportLength);
				System.Array.Copy(buf, 0, arrOutputReport, 1, Math.Min(buf.Length, nOutputReportLength - 1));
				arrOutputReport[0] = 0x00;
				Write();
			}
		}

		/// <summary>
		/// Runs on the read-completion thread with a new array: nInputReportLength bytes in drived
		/// mode, one fewer otherwise.
		/// </summary>
		protected abstract void DataReceived(byte[] data);
	}
}
