using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Iddk2000DotNet
{
	/// <summary>
	/// Managed wrapper over the native IDDK calls for one device handle. Input buffers are
	/// marshalled through a static pool shared by all instances, and streaming capture is delivered
	/// by one managed polling thread per instance.
	/// </summary>
	public class Iddk2000APIs
	{
		protected const uint SDK_VERSION = 0x03030000;	//v3.3.0.0
		/// <summary>
		/// IDs read back from native memory end at this many bytes.
		/// </summary>
		protected const int MAX_ID_LENGTH = 32;
		/// <summary>
		/// Guards the static pool lists, the buffer index and the used-byte count.
		/// </summary>
		protected static readonly object _locker = new object();
		/// <summary>
		/// Static, so StartCapture is serialised across every instance, not just this one.
		/// </summary>
		protected static readonly object _startCaptureMutex = new object();

		/// <summary>
		/// Native buffers of the shared pool. _ptrBufferSizes holds the size of the buffer at the
		/// same index, and the two lists are always changed together.
		/// </summary>
		private static List<IntPtr> _ptrBuffers = new List<IntPtr>();
		private static List<int> _ptrBufferSizes = new List<int>();
		/// <summary>
		/// Index of the buffer new blocks come from. It is always the last buffer in the list.
		/// </summary>
		private static int _currentBufferIdx = 0;
		/// <summary>
		/// Minimum size of each pool buffer. A larger request gets a buffer of exactly its size.
		/// </summary>
		private const int MaxBuffer = 2 * 1024 * 1024;	// 2 MB buffer
		private const int MaxDescSize = 260;

		protected static int iStreamImageRatio = 1;
		protected static IddkImageFormat streamImageFormat = IddkImageFormat.MonoRaw;
		/// <summary>
		/// Bytes already used in the buffer at _currentBufferIdx.
		/// </summary>
		protected static int _allocatedMem = 0;

		/// <summary>
		/// Resets the static native pool to one buffer and reserves its first allocateBytes bytes
		/// for the returned pointer. Every pointer handed out earlier, by any instance, is invalid
		/// after this, because the extra buffers are freed and the first one may be reallocated.
		/// Callers that pass 0 use it only to start a fresh run of GetNextPointerAddress calls.
		/// </summary>
		static IntPtr GetFirstPointerAddress(int allocateBytes)
		{
			int readjustedSize;
			lock (_locker)
			{
				_currentBufferIdx = 0;
				readjustedSize = (MaxBuffer < allocateBytes) ? allocateBytes : MaxBuffer;

				if (_ptrBuffers.Count > 0)
				{
					// The first buffer is replaced when it grew past MaxBuffer earlier, or when
					// this request needs more than MaxBuffer, so an oversized buffer shrinks back
					// on the next reset. Example: a 3 MB request makes buffer 0 exactly 3 MB, and
					// the next call with 0 frees it and allocates 2 MB again.
					if (_ptrBufferSizes[0] > MaxBuffer || allocateBytes > MaxBuffer)
					{
						Marshal.FreeHGlobal(_ptrBuffers[0]);
						_ptrBuffers[0] = Marshal.AllocHGlobal(readjustedSize);
						_ptrBufferSizes[0] = readjustedSize;
					}
				}

				if (_ptrBuffers.Count == 0)
				{
					_ptrBuffers.Add(Marshal.AllocHGlobal(readjustedSize));
					_ptrBufferSizes.Add(readjustedSize);
				}
				else
				{
					for (int i = 1; i < _ptrBuffers.Count; i++)
					{
						Marshal.FreeHGlobal(_ptrBuffers[i]);
					}
					_ptrBuffers.RemoveRange(1, _ptrBuffers.Count - 1);
					_ptrBufferSizes.RemoveRange(1, _ptrBufferSizes.Count - 1);
				}
				_allocatedMem = allocateBytes;
			}
			return _ptrBuffers[_currentBufferIdx];
		}

		/// <summary>
		/// Bump allocator over the pool. It returns the next allocateBytes bytes of the current
		/// buffer and opens a new buffer when they do not fit. It needs a prior
		/// GetFirstPointerAddress, since with an empty pool the size lookup throws. Blocks are
		/// placed back to back with no padding.
		/// </summary>
		static IntPtr GetNextPointerAddress(int allocateBytes)
		{
			IntPtr ptr;
			long ptrVal = 0;
			int readjustedSize;
			lock (_locker)
			{
				// Example: the current buffer is 2 MB with 1.5 MB used and 1 MB is requested. 2.5
				// MB exceeds 2 MB, so a new 2 MB buffer is added, the block starts at its offset
				// 0, and 1 MB is marked used. The 0.5 MB left in the previous buffer is not handed
				// out again before the next reset. A 5 MB request gets a buffer of exactly 5 MB.
				if (_allocatedMem + allocateBytes > _ptrBufferSizes[_currentBufferIdx])
				{
					readjustedSize = (allocateBytes > MaxBuffer) ? allocateBytes : MaxBuffer;
					_ptrBuffers.Add(Marshal.AllocHGlobal(readjustedSize));
					_ptrBufferSizes.Add(readjustedSize);
					_currentBufferIdx++;
					_allocatedMem = 0;
				}
				// The address is computed in Int64 so the same arithmetic works with 4-byte and
				// 8-byte pointers.
				ptrVal = _ptrBuffers[_currentBufferIdx].ToInt64() + _allocatedMem;
				_allocatedMem += allocateBytes;
			}
			ptr = new IntPtr(ptrVal);
			return ptr;
		}

		/// <summary>
		/// Accepts a non-empty string whose characters all lie in 0x01..0x7A. Spaces, digits and
		/// punctuation below 'z' pass. '{', '|', '}', '~', DEL and every non-ASCII character fail,
		/// as do null and the empty string.
		/// </summary>
		private bool CheckAsciiAlphaNum(string str)
		{
			if (str == null || str.Length == 0)
			{
				return false;
			}

			for (int i = 0; i < str.Length; i++)
			{
				unchecked
				{
					if (str[i] > 0x7A || str[i] == 0x00)	// Valid ascii value must not exceed 0x7A.
					{
						return false;
					}
				}
			}

			return true;
		}

		#region Miscellaneous API
		/// <summary>
		/// Gets current version of the IddkApi.
		/// </summary>
		/// <returns>Returns four octets version no in hexadecimal (ex:For version 2.2.0.5, It returns 0x02020005)</returns>
		public static uint GetSdkVersion()
		{
			return IddkNativeMethods.Iddk_GetSdkVersion();
		}

		/// <summary>
		/// Gets description of the IddkApi.
		/// </summary>
		/// <param name="sdkDescription">Returns pointer to memory containing SDK description, which is a NULL-terminated string</param>
		/// <returns></returns>
		public static IddkResult GetSdkDescription(out string sdkDescription)
		{
			IddkResult result = IddkResult.OK;
			sdkDescription = null;
			try
			{
				// Reserves the first 260 bytes of the pool for the description and resets the pool
				// like every marshalling path. ptrSize goes in as the capacity and comes back as
				// the length reported by the native call. That length is decoded as ASCII with no
				// NUL scan.
				IntPtr ptr = GetFirstPointerAddress(MaxDescSize);
				int ptrSize = MaxDescSize;
				result = IddkNativeMethods.Iddk_GetSdkDescription(ptr, ref ptrSize);
				if (result == IddkResult.OK)
				{
					byte[] bufferBytes = new byte[ptrSize];
					Marshal.Copy(ptr, bufferBytes, 0, ptrSize);
					Encoding enc = Encoding.ASCII;
					sdkDescription = enc.GetString(bufferBytes, 0, ptrSize);
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Get IddkApi configuration parameters.
		/// </summary>
		/// <param name="iddkConfig">Returns IddkConfig structure containing configuration values</param>
		/// <returns></returns>
		public static IddkResult GetSdkConfig(IddkConfig iddkConfig)
		{
			InternalIddkConfig internalIddkConfig = new InternalIddkConfig();

			// The native call runs before the null check, so a null argument still queries the SDK
			// and then returns InvalidParameter.
			IddkResult result = IddkNativeMethods.Iddk_GetSdkConfig(ref internalIddkConfig);

			if (iddkConfig == null)
			{
				return IddkResult.InvalidParameter;
			}

			if (result == IddkResult.OK)
			{
				iddkConfig.CommStd = internalIddkConfig.CommStd;
				iddkConfig.EnableLog = (internalIddkConfig.EnableLog == 1) ? true : false;
				iddkConfig.UartBaudrate = internalIddkConfig.UartBaudrate;
				iddkConfig.UartFlowControl = internalIddkConfig.UartFlowControl;
				iddkConfig.ResetOnOpenDevice = (internalIddkConfig.ResetOnOpenDevice == 1) ? true : false;
			}
			else
			{
				// On failure the caller's object is overwritten with USB, no logging, baud 0 and
				// no flow control, not left as it was.
				iddkConfig.CommStd = IddkCommStd.Usb;
				iddkConfig.EnableLog = false;
				iddkConfig.UartBaudrate = 0;
				iddkConfig.UartFlowControl = IddkFlowControl.None;
				iddkConfig.ResetOnOpenDevice = false;
			}

			return result;
		}

		/// <summary>
		/// Sets IddkApi configuration parameters.
		/// </summary>
		/// <param name="iddkConfig">IddkConfig structure containing configuration values</param>
		/// <returns></returns>
		public static IddkResult SetSdkConfig(IddkConfig iddkConfig)
		{
			InternalIddkConfig internalIddkConfig = new InternalIddkConfig();

			// iddkConfig has no null check and no try here, so null throws NullReferenceException
			// to the caller.
			internalIddkConfig.CommStd = iddkConfig.CommStd;
			// Booleans cross to native as bytes 1 or 0. GetSdkConfig reads only exactly 1 back as
			// true.
			internalIddkConfig.EnableLog = iddkConfig.EnableLog ? (byte)0x01 : (byte)0x00;
			internalIddkConfig.UartBaudrate = iddkConfig.UartBaudrate;
			internalIddkConfig.UartFlowControl = iddkConfig.UartFlowControl;
			internalIddkConfig.ResetOnOpenDevice = iddkConfig.ResetOnOpenDevice ? (byte)0x01 : (byte)0x00;

			return IddkNativeMethods.Iddk_SetSdkConfig(ref internalIddkConfig);
		}

		/// <summary>
		/// Gets device configuration parameters.
		/// </summary>
		/// <param name="deviceConfig">Returns IddkConfig structure containing configuration values</param>
		/// <returns></returns>
		public IddkResult GetDeviceConfig(IddkDeviceConfig deviceConfig)
		{
			if (deviceConfig == null)
				return IddkResult.InvalidParameter;

			IddkResult result = IddkNativeMethods.Iddk_GetDeviceConfig(m_hDevHandle, deviceConfig);

			return result;
		}

		/// <summary>
		/// Sets device configuration parameters.
		/// </summary>
		/// <param name="deviceConfig">IddkConfig structure containing configuration values</param>
		/// <returns></returns>
		public IddkResult SetDeviceConfig(IddkDeviceConfig deviceConfig)
		{
			if (deviceConfig == null)
				return IddkResult.InvalidParameter;

			return IddkNativeMethods.Iddk_SetDeviceConfig(m_hDevHandle, deviceConfig);
		}

		/// <summary>
		/// Scans all attached iCAM camera devices
		/// </summary>
		/// <param name="deviceDescs">IddkDeviceDesc structures containing information of attached iCAMs</param>
		/// <returns></returns>
		public static IddkResult ScanDevices(List<string> deviceDescs)
		{
			int arraySize = 0;
			IddkResult result = IddkResult.OK;
			if (deviceDescs == null)
				return IddkResult.InvalidParameter;
			deviceDescs.Clear();

			try
			{
                IntPtr arrayStart = IntPtr.Zero;
				result = IddkNativeMethods.Iddk_ScanDevices(out arrayStart, out arraySize);
                if (result == IddkResult.OK && arrayStart != IntPtr.Zero && arraySize > 0)
                {
                    // Pointer width decides whether each array entry is read as 4 or 8 bytes.
                    int ptrSize = Marshal.SizeOf(IntPtr.Zero);
                    for (int i = 0; i < arraySize; i++)
                    {
                        int pointerOffset = i * Marshal.SizeOf(IntPtr.Zero);
                        long ptrValue = 0;

                        if (ptrSize == 4)
                        {
                            ptrValue = Marshal.ReadInt32(arrayStart, pointerOffset);
                        } else if (ptrSize == 8)
                        {
                            ptrValue = Marshal.ReadInt64(arrayStart, pointerOffset);
                        }

                        IntPtr ptr = new IntPtr(ptrValue);

                        // 64 bytes are copied per entry, but the NUL scan stops at MAX_ID_LENGTH,
                        // so a description longer than 32 bytes is cut to 32.
                        byte[] bufferBytes = new byte[MAX_ID_LENGTH + 32];

                        if (ptr != IntPtr.Zero)
                        {
                            Marshal.Copy(ptr, bufferBytes, 0, MAX_ID_LENGTH + 32);
                            int j;
                            for (j = 0; ((bufferBytes[j] != 0x00) && (j < MAX_ID_LENGTH)); j++) ;

                            Encoding enc = Encoding.ASCII;
                            deviceDescs.Add(enc.GetString(bufferBytes, 0, j));
                        }
                        else
                        {
                            deviceDescs[i] = "";
                            result = IddkResult.InvalidMemory;
                            break;
                        }
                    }
                }
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch (Exception)
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}
		#endregion

		#region Device Control API
		/// <summary>
		/// Default constructor of Iddk2000APIs
		/// </summary>
		public Iddk2000APIs()
		{
		}

		/// <summary>
		/// Opens an attached iCAM camera device with the designed deviceDesc.
		/// </summary>
		/// <param name="deviceDesc">Device description value.</param>
		/// <returns></returns>
		public IddkResult OpenDevice(string deviceDesc)
		{
			// The native SDK must report exactly 0x03030000. Any other version, older or newer, is
			// refused before a device is opened.
			try
			{
				// Get IDDK SDK version
				uint SdkVersion = GetSdkVersion();

				// Verify if IDDK SDK version is supported
				if (SdkVersion != SDK_VERSION)
				{
					return IddkResult.VersionIncompatible;
				}

				// Every device call on this instance passes the handle written here. It stays
				// IntPtr.Zero until this call writes it.
				IddkResult result = IddkNativeMethods.Iddk_OpenDevice(deviceDesc, out m_hDevHandle);

				return result;
			}
			catch
			{
				return IddkResult.UnexpectedError;
			}
		}

		/// <summary>
		/// Closes the attached device.
		/// </summary>
		/// <returns></returns>
		public IddkResult CloseDevice()
		{
			try
			{
				// Frees the whole static pool shared by all instances, so pool pointers another
				// instance is still using are invalid afterwards. The next GetFirstPointerAddress
				// rebuilds the pool.
				lock (_locker)
				{
					for (int i = 0; i < _ptrBuffers.Count; i++)
					{
						if (_ptrBuffers[i] != IntPtr.Zero)
						{
							Marshal.FreeHGlobal(_ptrBuffers[i]);
						}
					}
					_ptrBuffers.Clear();
					_ptrBufferSizes.Clear();
					IddkResult result = IddkNativeMethods.Iddk_CloseDevice(m_hDevHandle);
					return result;
				}
			}
			catch
			{
				return IddkResult.UnexpectedError;
			}
		}

		/// <summary>
		/// Gets information of the attached device.
		/// </summary>
		/// <param name="deviceInfo"></param>
		/// <returns></returns>
		public IddkResult GetDeviceInfo(IddkDeviceInfo deviceInfo)
		{
			if (deviceInfo == null)
				return IddkResult.InvalidParameter;

			IddkResult result = IddkNativeMethods.Iddk_GetDeviceInfo(m_hDevHandle, deviceInfo);

			return result;
		}

		/// <summary>
		/// Initializes the camera device.
		/// </summary>
		/// <param name="imageWidth">Returns the width of the captured iris image</param>
		/// <param name="imageHeight">Returns the height of the captured iris image</param>
		/// <returns></returns>
		public IddkResult InitCamera(IddkInteger imageWidth, IddkInteger imageHeight)
		{
			try
			{
				int iWidth = 0;
				int iHeight = 0;
				IddkResult result = IddkNativeMethods.Iddk_InitCamera(m_hDevHandle, out iWidth, out iHeight);

				// The sizes are copied even when the native call fails, and only into holders that
				// are not null.
				if (imageWidth != null)
				{
					imageWidth.Value = iWidth;
				}
				if (imageHeight != null)
				{
					imageHeight.Value = iHeight;
				}
				return result;
			}
			catch
			{
				return IddkResult.UnexpectedError;
			}
		}

		/// <summary>
		/// Deinitializes the camera device.
		/// </summary>
		/// <returns></returns>
		public IddkResult DeinitCamera()
		{
			return IddkNativeMethods.Iddk_DeinitCamera(m_hDevHandle);
		}

		/// <summary>
		/// Starts to capture an iris image.
		/// </summary>
		/// <param name="captureMode">Types of automatic capture</param>
		/// <param name="captureModeParam">Specifies the number of frames desired for capture</param>
		/// <param name="qualityMode">Can specify that the result image is to be derived from qualified frames</param>
		/// <param name="operationMode">Capture mode and capture operation mode for multiple frames</param>
		/// <param name="eyeSubtype">Determines the subject's eye to be captured</param>
		/// <param name="captureProc">Assigns the callback function for retrieving captured frames</param>
		/// <param name="param">Object passed back to the callback function</param>
		/// <returns></returns>
		public IddkResult StartCapture(IddkCaptureMode captureMode, int captureModeParam, IddkQualityMode qualityMode, IddkCaptureOperationMode operationMode, IddkEyeSubtype eyeSubtype, bool autoLeds, IDDKCAPTUREPROC captureProc, object param)
		{
			// Native code gets no callback here. Frames and status reach captureProc only through
			// the managed polling thread started below.
			IddkResult result = IddkNativeMethods.Iddk_StartCapture(m_hDevHandle, captureMode, captureModeParam, qualityMode, operationMode, eyeSubtype, autoLeds, null, null);

			if (captureProc != null && result == IddkResult.OK)
			{
				// The mutex is static, so starts are serialised across all instances. The previous
				// polling thread is told to stop and is joined before the callback and sender are
				// replaced, so one instance never has two threads polling. Calling StartCapture
				// from inside the callback would make the capture thread join itself and block
				// forever.
				lock (_startCaptureMutex)
				{
					m_CaptureProcRunning = false;
					if (m_CaptureThread != null)
					{
						m_CaptureThread.Join();
					}
					CaptureProc = captureProc;
					this.Sender = param;
					this.EnableStream = true;
					m_CaptureThread = new Thread(new ThreadStart(CaptureProcess));
					// Must be set before Start, or the new thread could see the flag still false
					// and exit at once.
					m_CaptureProcRunning = true;
					m_CaptureThread.Start();
				}
			}

			return result;
		}

		protected IDDKCAPTUREPROC CaptureProc;
		protected Object Sender;
		/// <summary>
		/// Cleared to ask the polling thread to stop. The thread reads it once per pass and also
		/// clears it itself when capture ends or fails.
		/// </summary>
		protected bool m_CaptureProcRunning;
		protected Thread m_CaptureThread;
		protected bool EnableStream; // when false, only the capture status is polled.

		/// <summary>
		/// For stream image and capture status
		/// </summary>
		protected void CaptureProcess()
		{
			IddkResult result = IddkResult.OK;
			List<IddkImage> streamImages = new List<IddkImage>();
			IddkCaptureStatus captureStatus = IddkCaptureStatus.Idle;

			// Every callback runs on this thread. When a stream frame arrives the callback runs
			// twice in one pass: first with the images, then with null images and the status. Any
			// non-OK result ends the loop with a single Abort report carrying that result. A
			// Complete or Abort status ends it after being reported normally.
			while (m_CaptureProcRunning)
			{
				// Once the device reports streaming as disabled, EnableStream stays false for the
				// rest of this thread. Only the next StartCapture turns it back on.
				if (EnableStream)
				{
					// The same list is passed to every callback and is cleared by the next
					// GetStreamImage, so a callback that keeps images must copy them.
					result = GetStreamImage(streamImages, out captureStatus);
					if (result == IddkResult.OK)
					{
						// Callback Sender.CaptureProc() with the stream images
						if (CaptureProc != null)
						{
							CaptureProc(Sender, streamImages, captureStatus, result);
						}
					}
					else if (result == IddkResult.SE_NoFrameAvailable)
					{
						// No frame yet is not treated as an error. The status is polled instead,
						// and a success there keeps the loop running.
						result = GetCaptureStatus(out captureStatus);
					}
					else if (result == IddkResult.DEV_FunctionDisabled)
					{
						// IddkApi is still using EVF from H/W, need to disable stream image through S/W
						// GetStreamImage is no more necessary, but we still have to call GetCaptureStatus
						EnableStream = false;
						result = GetCaptureStatus(out captureStatus);
					}
				}
				else
				{
					result = GetCaptureStatus(out captureStatus);
				}

				if (result != IddkResult.OK)
				{
					m_CaptureProcRunning = false;
					if (CaptureProc != null)
					{
						CaptureProc(Sender, null, IddkCaptureStatus.Abort, result);
					}
				}
				else if (CaptureProc != null)
				{
					// Callback Sender.CaptureProc()
					CaptureProc(Sender, null, captureStatus, result);
				}

				if (!EnableStream)
				{
					// Only the status-only mode waits, about 30 ms per pass. In streaming mode the
					// pace is set by GetStreamImage alone.
					Thread.Sleep(30);
				}

				if (result == IddkResult.OK &&
					(captureStatus == IddkCaptureStatus.Complete ||
						captureStatus == IddkCaptureStatus.Abort))
				{
					// If the operation mode was STARTONLY, IDDK returned Complete status.
					// we have to send signal to while() loop
					m_CaptureProcRunning = false;
				}
			}
		}

		/// <summary>
		/// Stops an on-going capture operation.
		/// </summary>
		/// <returns></returns>
		public IddkResult StopCapture()
		{
			return IddkNativeMethods.Iddk_StopCapture(m_hDevHandle);
		}

		/// <summary>
		/// Qualifies and prepares capture results in algorithm result buffers, which are ready to be retrieved by calling
		/// Iddk_GetResultXxx() functions.
		/// </summary>
		/// <param name="eyeSubtype">Type of eye capture to operate on</param>
		/// <returns></returns>
		public IddkResult ClearCapture(IddkEyeSubtype eyeSubtype)
		{
			return IddkNativeMethods.Iddk_ClearCapture(m_hDevHandle, eyeSubtype);
		}

		/// <summary>
		/// Qualifies and prepares capture results in algorithm result buffers, which are ready to be retrieved by calling
		/// Iddk_GetResultXxx() functions.
		/// </summary>
		/// <returns>IddkResult</returns>
		public IddkResult OperateCapture()
		{
			return IddkNativeMethods.Iddk_OperateCapture(m_hDevHandle);
		}

		/// <summary>
		/// Gets current capture status of the camera.
		/// </summary>
		/// <param name="captureStatus">Returns information about result of the previous capture operation and current device status</param>
		/// <returns></returns>
		public IddkResult GetCaptureStatus(out IddkCaptureStatus captureStatus)
		{
			captureStatus = IddkCaptureStatus.Idle;
			IddkResult result = IddkNativeMethods.Iddk_GetCaptureStatus(m_hDevHandle, out captureStatus);
			return result;
		}

		/// <summary>
		/// Retrieves the current frame image from camera.
		/// </summary>
		/// <param name="images">Returns the current frame image</param>
		/// <param name="captureStatus">Returns the image capturing status</param>
		/// <returns></returns>
		public IddkResult GetStreamImage(List<IddkImage> images, out IddkCaptureStatus captureStatus)
		{
			captureStatus = IddkCaptureStatus.Idle;
			int arraySize = 0;
			if (images == null)
				return IddkResult.InvalidParameter;
			images.Clear();

			IddkResult result = IddkResult.UnexpectedError;
			try
			{
				IntPtr arrayStart = IntPtr.Zero;
				result = IddkNativeMethods.Iddk_GetStreamImage(m_hDevHandle, out arrayStart, out arraySize, out captureStatus);
				if (result == IddkResult.OK && arraySize > 0)
				{
					IddkImage image;
					for (int i = 0; i < arraySize; i++)
					{
						// Entries are read at a stride of the marshalled InternalIddkImage size,
						// so that struct's layout must match the native array element.
						InternalIddkImage internalImage = (InternalIddkImage)Marshal.PtrToStructure(
							new IntPtr(arrayStart.ToInt64() + i * Marshal.SizeOf(typeof(InternalIddkImage))),
							typeof(InternalIddkImage));
						image = null;
						if (internalImage.ImageData != IntPtr.Zero)
						{
							image = new IddkImage();
							image.ImageWidth = internalImage.ImageWidth;
							image.ImageHeight = internalImage.ImageHeight;
							image.ImageKind = (IddkImageKind)internalImage.ImageKind;
							image.ImageFormat = (IddkImageFormat)internalImage.ImageFormat;
							image.ImageData = new byte[internalImage.ImageDataLen];
							Marshal.Copy(internalImage.ImageData, image.ImageData, 0, internalImage.ImageDataLen);
						}
						// An entry without data is added as null, so list positions match the
						// native array.
						images.Add(image);
					}
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Returns captured result image.
		/// </summary>
		/// <param name="imageKind">Image acquisition mode of the camera (Face Mode or Standard Mode)</param>
		/// <param name="imageFormat">Image format of the result image</param>
		/// <param name="compressionQuality">JPEG compression quality</param>
		/// <param name="images">Returns captured result images</param>
		/// <returns></returns>
		public IddkResult GetResultImage(IddkImageKind imageKind, IddkImageFormat imageFormat, byte compressionQuality, List<IddkImage> images)
		{
			IddkResult result = IddkResult.UnexpectedError;
			int arraySize = 0;
			if (images == null)
				return IddkResult.InvalidParameter;
			images.Clear();

			try
			{
				IntPtr arrayStart = IntPtr.Zero;
				result = IddkNativeMethods.Iddk_GetResultImage(m_hDevHandle, imageKind, imageFormat, compressionQuality, out arrayStart, out arraySize);

				switch (result)
				{
					case IddkResult.OK:
					// Unqualified-frame results still carry images. They are copied and the code
					// is returned unchanged, so the caller can tell a partial result from a full
					// one.
					case IddkResult.SE_LeftFrameUnqualified:
					case IddkResult.SE_RightFrameUnqualified:
						if (arrayStart != IntPtr.Zero && arraySize > 0)
						{
							IddkImage image = null;
							for (int i = 0; i < arraySize; i++)
							{
								InternalIddkImage internalImage = new InternalIddkImage();
								internalImage = (InternalIddkImage)Marshal.PtrToStructure(
									new IntPtr(arrayStart.ToInt64() + i * Marshal.SizeOf(typeof(InternalIddkImage))),
									typeof(InternalIddkImage));
								image = null;
								if (internalImage.ImageData != IntPtr.Zero)
								{
									image = new IddkImage();
									image.ImageWidth = internalImage.ImageWidth;
									image.ImageHeight = internalImage.ImageHeight;
									image.ImageKind = (IddkImageKind)internalImage.ImageKind;
									image.ImageFormat = (IddkImageFormat)internalImage.ImageFormat;
									image.ImageData = new byte[internalImage.ImageDataLen];
									Marshal.Copy(internalImage.ImageData, image.ImageData, 0, internalImage.ImageDataLen);
								}
								images.Add(image);
							}
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Returns quality of both eye capture.
		/// </summary>
		/// <param name="qualities">Returns quality information of the captured iris images.</param>
		/// <returns></returns>
		public IddkResult GetResultQuality(List<IddkIrisQuality> qualities)
		{
			IddkResult result = IddkResult.UnexpectedError;
			int arraySize = 0;
			if (qualities == null)
				return IddkResult.InvalidParameter;
			qualities.Clear();

			try
			{
				IntPtr arrayStart = new IntPtr();
				result = IddkNativeMethods.Iddk_GetResultQuality(m_hDevHandle, out arrayStart, out arraySize);
				switch (result)
				{
					case IddkResult.OK:
					case IddkResult.SE_RightFrameUnqualified:
					case IddkResult.SE_LeftFrameUnqualified:
						if (arrayStart != IntPtr.Zero && arraySize > 0)
						{
							IddkIrisQuality iirisQuality = new IddkIrisQuality();
							for (int i = 0; i < arraySize; i++)
							{
								// IddkIrisQuality is read straight from native memory, so its
								// marshalled size and layout set the stride.
								iirisQuality = (IddkIrisQuality)Marshal.PtrToStructure(new IntPtr(arrayStart.ToInt64() + i * Marshal.SizeOf(iirisQuality)), typeof(IddkIrisQuality));
								qualities.Add(iirisQuality);
							}
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		public IddkResult GetImageData(IddkImage lanvevexImage, IddkImage image)
		{
			IddkResult result = IddkResult.UnexpectedError;
			if (image == null || lanvevexImage == null)
			{
				return IddkResult.InvalidParameter;
			}

			try
			{
				// Resets the pool before marshalling, so the input image and the output block both
				// come from fresh space. Example: a 300 KB input occupies the start of buffer 0,
				// its struct follows, and a 300 KB output still fits in the same 2 MB buffer. A 3
				// MB output gets its own 3 MB buffer.
				GetFirstPointerAddress(0);
				IntPtr ptr = ImageStructureToPtr(lanvevexImage);
				InternalIddkImage internalImage = new InternalIddkImage();
				internalImage.ImageData = IntPtr.Zero;
				// The first call, with ImageData zero, is used for the size in ImageDataLen. The
				// second call is handed a pool block of that size to fill.
				result = IddkNativeMethods.Iddk_GetImageData(ptr, out internalImage);

				if (result == IddkResult.OK)
				{
					// This block lives in the pool, so its bytes are copied into a managed array
					// below before anything resets the pool.
					internalImage.ImageData = GetNextPointerAddress(internalImage.ImageDataLen);
					result = IddkNativeMethods.Iddk_GetImageData(ptr, out internalImage);

					if (result == IddkResult.OK && internalImage.ImageData != IntPtr.Zero)
					{
						image.ImageKind = (IddkImageKind)internalImage.ImageKind;
						image.ImageFormat = (IddkImageFormat)internalImage.ImageFormat;
						image.ImageWidth = internalImage.ImageWidth;
						image.ImageHeight = internalImage.ImageHeight;
						image.ImageData = new byte[internalImage.ImageDataLen];
						Marshal.Copy(internalImage.ImageData, image.ImageData, 0, image.ImageData.Length);
					}
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Returns captured result ISO/IEC standard image.
		/// </summary>
		/// <param name="isoRevision">ISO standard revision</param>
		/// <param name="imageFormat">Recognized value for ISO revision 19794-6:2005 maps to filled #22 field and value for ISO revision 39794-6:2011 to #20-3</param>
		/// <param name="imageKind">Image kind for image quality field #7, the same as IddkImageKind</param>
		/// <param name="compressionQuality">The compression ratio of image data to image file size</param>
		/// <param name="eyeSubtype">Determines left or right eye containing iris image interested</param>
		/// <param name="isoImage">Returns the ISO/IEC standard image</param>
		/// <returns></returns>
		public IddkResult GetResultIsoImage(IddkIsoRevision isoRevision, IddkImageFormat imageFormat, IddkImageKind imageKind, byte compressionQuality, IddkEyeSubtype eyeSubtype, IddkDataBuffer isoImage)
		{
			IddkResult result = IddkResult.OK;
			InternalIddkDataBuffer internalImage = new InternalIddkDataBuffer();
			if (isoImage == null)
				return IddkResult.InvalidParameter;

			try
			{
				result = IddkNativeMethods.Iddk_GetResultIsoImage(m_hDevHandle, isoRevision, imageFormat, imageKind, compressionQuality, eyeSubtype, out internalImage);

				switch (result)
				{
					case IddkResult.OK:
					case IddkResult.SE_LeftFrameUnqualified:
					case IddkResult.SE_RightFrameUnqualified:
						// As in GetResultImage, an unqualified frame still yields data along with
						// its result code.
						if (internalImage.Data != IntPtr.Zero)
						{
							isoImage.Data = new byte[internalImage.DataSize];
							Marshal.Copy(internalImage.Data, isoImage.Data, 0, isoImage.Data.Length);
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Returns captured iris template
		/// </summary>
		/// <param name="template">Returns iris template</param>
		/// <returns></returns>
		public IddkResult GetResultTemplate(IddkDataBuffer template)
		{
			IddkResult result = IddkResult.OK;
			InternalIddkDataBuffer internalImage = new InternalIddkDataBuffer();
			if (template == null)
				return IddkResult.InvalidParameter;

			try
			{
				result = IddkNativeMethods.Iddk_GetResultTemplate(m_hDevHandle, out internalImage);
				switch (result)
				{
					case IddkResult.OK:
					case IddkResult.SE_LeftFrameUnqualified:
					case IddkResult.SE_RightFrameUnqualified:
						if (internalImage.Data != IntPtr.Zero)
						{
							template.Data = new byte[internalImage.DataSize];
							Marshal.Copy(internalImage.Data, template.Data, 0, template.Data.Length);
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Gets information of enrolled iris template from the attached device.
		/// </summary>
		/// <param name="template">Contains the iris template whose information will be retrieved</param>
		/// <param name="templateInfo">Returns information of the specified iris template</param>
		/// <returns></returns>
		public IddkResult GetTemplateInfo(IddkDataBuffer template, IddkTemplateInfo templateInfo)
		{
			IddkResult result = IddkResult.OK;
			if (templateInfo == null)
				return IddkResult.InvalidParameter;

			try
			{
				GetFirstPointerAddress(0);
				// template is not checked. A null argument reaches native code as a descriptor of
				// size 0, and the same holds for the other StructureToPtr callers without a guard.
				IntPtr ptr = StructureToPtr(template);
				result = IddkNativeMethods.Iddk_GetTemplateInfo(m_hDevHandle, ptr, templateInfo);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch (Exception)
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}
		#endregion Device Control API

		#region Enrolling & Gallery API
		/// <summary>
		/// Load all enrollee IDs stored in the attached device.
		/// </summary>
		/// <param name="enrollIds">Returns name array of enrollee IDs stored</param>
		/// <param name="numberOfEnrollIds">Returns number of enrollee IDs</param>
		/// <param name="numberOfUsedSlots">Returns total number of the used slots for iris templates</param>
		/// <param name="numberOfMaxSlots">Returns maximum number of slots for iris templates</param>
		/// <returns></returns>
		public IddkResult LoadGallery(List<string> enrollIds, IddkInteger numberOfEnrollIds, IddkInteger numberOfUsedSlots, IddkInteger numberOfMaxSlots)
		{
			IddkResult result = IddkResult.OK;
			IntPtr arrayStart = IntPtr.Zero;
			int arraySize = 0;
			int usedSlots = 0;
			int maxSlots = 0;

			try
			{
				if (enrollIds == null)
				{
					result = IddkNativeMethods.Iddk_LoadGallery(m_hDevHandle, ref arrayStart, out arraySize, out usedSlots, out maxSlots);
				}
				else
				{
					enrollIds.Clear();
					// new IntPtr() equals IntPtr.Zero, so both branches make the same native call.
					// They differ only in clearing the list.
					arrayStart = new IntPtr();
					result = IddkNativeMethods.Iddk_LoadGallery(m_hDevHandle, ref arrayStart, out arraySize, out usedSlots, out maxSlots);
				}

				if (result == IddkResult.OK)
				{
					if (enrollIds != null && arrayStart != IntPtr.Zero && arraySize > 0)
					{
						int ptrSize = Marshal.SizeOf(IntPtr.Zero);
						for (int i = 0; i < arraySize; i++)
						{
							long ptrValue = 0;

							if (ptrSize == 4)
							{
								ptrValue = Marshal.ReadInt32(arrayStart, i * ptrSize);
							}
							else if (ptrSize == 8)
							{
								ptrValue = Marshal.ReadInt64(arrayStart, i * ptrSize);
							}

							IntPtr ptr = new IntPtr(ptrValue);
							byte[] bufferBytes = new byte[MAX_ID_LENGTH];

							if (ptr != IntPtr.Zero)
							{
								// Each ID is copied as a fixed 32-byte block and ends at the first
								// NUL.
								Marshal.Copy(ptr, bufferBytes, 0, MAX_ID_LENGTH);
								int j;
								for (j = 0; ((bufferBytes[j] != 0x00) && (j < MAX_ID_LENGTH)); j++) ;

								Encoding enc = Encoding.ASCII;
								enrollIds.Add(enc.GetString(bufferBytes, 0, j));
							}
							else
							{
								// A null entry ends the list with an empty string and sets
								// InvalidMemory. The counts below are still written, and
								// numberOfEnrollIds gets the native count, not the list length.
								enrollIds.Add("");
								result = IddkResult.InvalidMemory;
								break;
							}
						}
					}

					if (numberOfUsedSlots != null)
					{
						numberOfUsedSlots.Value = usedSlots;
					}
					if (numberOfMaxSlots != null)
					{
						numberOfMaxSlots.Value = maxSlots;
					}
					if (numberOfEnrollIds != null)
					{
						numberOfEnrollIds.Value = arraySize;
					}
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Gets information about the iris gallery.
		/// It contains IDs of the enrollees and status of the gallery.
		/// </summary>
		/// <param name="enrollIds">Returns name array of the enrollee IDs stored</param>
		/// <param name="numberOfEnrollIds">Returns number of the enrollee IDs</param>
		/// <param name="numberOfUsedSlots">Returns total number of the used slots for iris templates</param>
		/// <param name="numberOfMaxSlots">Returns maximum number of slots for iris templates</param>
		/// <returns></returns>
		public IddkResult GetGalleryInfo(List<string> enrollIds, IddkInteger numberOfEnrollIds, IddkInteger numberOfUsedSlots, IddkInteger numberOfMaxSlots)
		{
			IddkResult result = IddkResult.OK;
			IntPtr arrayStart = IntPtr.Zero;
			int arraySize = 0;
			int usedSlots = 0;
			int maxSlots = 0;
			// Unlike LoadGallery, at least one output must be supplied.
			if ((enrollIds == null) && (numberOfEnrollIds == null) && (numberOfUsedSlots == null) && (numberOfMaxSlots == null))
				return IddkResult.InvalidParameter;

			try
			{
				if (enrollIds == null)
				{
					result = IddkNativeMethods.Iddk_GetGalleryInfo(m_hDevHandle, ref arrayStart, out arraySize, out usedSlots, out maxSlots);
				}
				else
				{
					enrollIds.Clear();
					arrayStart = new IntPtr();
					result = IddkNativeMethods.Iddk_GetGalleryInfo(m_hDevHandle, ref arrayStart, out arraySize, out usedSlots, out maxSlots);
				}

				if (result == IddkResult.OK)
				{
					if (enrollIds != null && arrayStart != IntPtr.Zero && arraySize > 0)
					{
						int ptrSize = Marshal.SizeOf(IntPtr.Zero);
						for (int i = 0; i < arraySize; i++)
						{
							long ptrValue = 0;

							if (ptrSize == 4)
							{
								ptrValue = Marshal.ReadInt32(arrayStart, i * ptrSize);
							}
							else if (ptrSize == 8)
							{
								ptrValue = Marshal.ReadInt64(arrayStart, i * ptrSize);
							}

							IntPtr ptr = new IntPtr(ptrValue);
							byte[] bufferBytes = new byte[MAX_ID_LENGTH];

							if (ptr != IntPtr.Zero)
							{
								Marshal.Copy(ptr, bufferBytes, 0, MAX_ID_LENGTH);
								int j;
								for (j = 0; ((bufferBytes[j] != 0x00) && (j < MAX_ID_LENGTH)); j++) ;

								Encoding enc = Encoding.ASCII;
								enrollIds.Add(enc.GetString(bufferBytes, 0, j));
							}
							else
							{
								enrollIds.Add("");
								result = IddkResult.InvalidMemory;
								break;
							}
						}
					}

					if (numberOfUsedSlots != null)
					{
						numberOfUsedSlots.Value = usedSlots;
					}
					if (numberOfMaxSlots != null)
					{
						numberOfMaxSlots.Value = maxSlots;
					}
					if (numberOfEnrollIds != null)
					{
						numberOfEnrollIds.Value = arraySize;
					}
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Enrolls an iris template with specified enrollee ID.
		/// </summary>
		/// <param name="enrollId">Enrollee ID to be enrolled</param>
		/// <param name="template">Iris template data buffer to be enrolled</param>
		/// <returns></returns>
		public IddkResult EnrollTemplate(string enrollId, IddkDataBuffer template)
		{
			IddkResult result = IddkResult.OK;
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			try
			{
				IntPtr ptr = IntPtr.Zero;
				// A missing template or missing data passes IntPtr.Zero instead of an empty
				// descriptor, unlike Compare11WithTemplate.
				if (template != null && template.Data != null)
				{
					GetFirstPointerAddress(0);
					ptr = StructureToPtr(template);
				}
				result = IddkNativeMethods.Iddk_EnrollTemplate(m_hDevHandle, enrollId, ptr);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Enrolls an captured iris image to the database with specified enrollee ID.
		/// </summary>
		/// <param name="enrollId">Enrollee ID to be enrolled</param>
		/// <returns></returns>
		public IddkResult EnrollCapture(string enrollId)
		{
			IddkResult result = IddkResult.OK;
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			try
			{
				result = IddkNativeMethods.Iddk_EnrollCapture(m_hDevHandle, enrollId);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Unenrolls one specific iris template
		/// </summary>
		/// <param name="unenrollId">Enrollee ID to be unenrolled</param>
		/// <returns></returns>
		public IddkResult UnenrollTemplate(string unenrollId)
		{
			try
			{
				// Null passes this check and goes to native as is. An empty string or a character
				// above 0x7A is refused.
				if (!CheckAsciiAlphaNum(unenrollId) && unenrollId != null)
					return IddkResult.InvalidParameter;
				IddkResult result = IddkNativeMethods.Iddk_UnenrollTemplate(m_hDevHandle, unenrollId);
				return result;
			}
			catch
			{
				return IddkResult.UnexpectedError;
			}
		}

		/// <summary>
		/// Commits specified enrollments which haven't been stored in EEPROM.
		/// </summary>
		/// <returns>IddkResult</returns>
		public IddkResult CommitGallery()
		{
			return IddkNativeMethods.Iddk_CommitGallery(m_hDevHandle);
		}

		/// <summary>
		/// Get information for an enrollee
		/// </summary>
		/// <param name="enrolleeId">enrollee ID</param>
		/// <param name="templateInfo">Returns template information about the specified enrollee ID</param>
		/// <returns></returns>
		public IddkResult GetEnrolleeInfo(string enrolleeId, IddkTemplateInfo templateInfo)
		{
			if (templateInfo == null)
				return IddkResult.InvalidParameter;
			if (!CheckAsciiAlphaNum(enrolleeId))
				return IddkResult.InvalidParameter;

			return IddkNativeMethods.Iddk_GetEnrolleeInfo(m_hDevHandle, enrolleeId, templateInfo);
		}

		/// <summary>
		/// Gets the enrollee's iris template.
		/// </summary>
		/// <param name="enrolleeId">Enrollee ID</param>
		/// <param name="template">Returns the specified iris template</param>
		/// <returns></returns>
		public IddkResult GetEnrolleeTemplate(string enrolleeId, IddkDataBuffer template)
		{
			IddkResult result = IddkResult.OK;
			if (!CheckAsciiAlphaNum(enrolleeId))
				return IddkResult.InvalidParameter;
			if (template == null)
				return IddkResult.InvalidParameter;

			try
			{
				InternalIddkDataBuffer internalTemplate = new InternalIddkDataBuffer();
				result = IddkNativeMethods.Iddk_GetEnrolleeTemplate(m_hDevHandle, enrolleeId, out internalTemplate);
				if ((result == IddkResult.OK) && (internalTemplate.Data != IntPtr.Zero))
				{
					template.Data = new byte[internalTemplate.DataSize];
					Marshal.Copy(internalTemplate.Data, template.Data, 0, template.Data.Length);
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}
		#endregion Enrolling & Gallery API

		#region Template Comparison API
		/// <summary>
		/// Compares an iris template with one iris template prestored in the database.
		/// </summary>
		/// <param name="enrollId">Pre-enrolled one iris template ID</param>
		/// <param name="distance">Returns the matching distance between both templates</param>
		/// <returns></returns>
		public IddkResult Compare11(string enrollId, out float distance)
		{
			// distance stays 0 whenever the ID is refused.
			distance = 0;
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			IddkResult result = IddkNativeMethods.Iddk_Compare11(m_hDevHandle, enrollId, out distance);
			return result;
		}

		/// <summary>
		/// Compares an iris template with an specified iris template stored in given iris template.
		/// </summary>
		/// <param name="template">Pre-enrolled one iris template</param>
		/// <param name="distance">Returns the matching distance between both templates</param>
		/// <returns></returns>
		public IddkResult Compare11WithTemplate(IddkDataBuffer template, out float distance)
		{
			IddkResult result = IddkResult.UnexpectedError;
			distance = 0;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = StructureToPtr(template);
				result = IddkNativeMethods.Iddk_Compare11WithTemplate(m_hDevHandle, ptr, out distance);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Compares an iris template with all iris templates stored in the iCAM0000, and ranks the IDs of matching templates and distances.
		/// All the results are return in descending match order .
		/// </summary>
		/// <param name="maxDistance">Maximum distance which is used as the lowest matching selection. If none higher
		/// higher distance than the parameter is achieved, just 0 will be returned in the comparisonResults.</param>
		/// <param name="comparisonResults">Returns IddkComparisonResult structures containing comparison results</param>
		/// <returns></returns>
		public IddkResult Compare1N(float maxDistance, List<IddkComparisonResult> comparisonResults)
		{
			IddkResult result = IddkResult.UnexpectedError;
			int arraySize = 0;
			IntPtr arrayStart = IntPtr.Zero;
			if (comparisonResults == null)
				return IddkResult.InvalidParameter;
			comparisonResults.Clear();

			try
			{
				result = IddkNativeMethods.Iddk_Compare1N(m_hDevHandle, maxDistance, out arrayStart, out arraySize);
				if (result == IddkResult.OK)
				{
					if (arrayStart != IntPtr.Zero && arraySize != 0)
					{
						IddkComparisonResult iResult = new IddkComparisonResult();
						for (int i = 0; i < arraySize; i++)
						{
							iResult = (IddkComparisonResult)Marshal.PtrToStructure(new IntPtr(arrayStart.ToInt64() + i * Marshal.SizeOf(typeof(IddkComparisonResult))), typeof(IddkComparisonResult));
							comparisonResults.Add(iResult);
						}
					}
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}
		#endregion Template Comparison API

		#region Tamper-resistance APIs
		/// <summary>
		/// Uploads customer certificate and updates new camera certificate to an attached device.
		/// </summary>
		/// <param name="signedX509Cert">Customer X.509 certificate signed by LanveVex CA</param>
		/// <returns></returns>
		public IddkResult UpdateCustomerCertificate(IddkDataBuffer signedX509Cert)
		{
			IddkResult result = IddkResult.UnexpectedError;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = StructureToPtr(signedX509Cert);
				result = IddkNativeMethods.Iddk_UpdateCustomerCertificate(m_hDevHandle, ptr);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Exports the camera X.509 certificate from an attached device.
		/// </summary>
		/// <param name="camX509Cert">Returns the camera X.509 certificate in PEM format</param>
		/// <returns></returns>
		public IddkResult GetCameraCertificate(IddkDataBuffer camX509Cert)
		{
			IddkResult result = IddkResult.OK;
			InternalIddkDataBuffer iCamX509Cert = new InternalIddkDataBuffer();
			if (camX509Cert == null)
				return IddkResult.InvalidParameter;

			try
			{
				result = IddkNativeMethods.Iddk_GetCameraCertificate(m_hDevHandle, out iCamX509Cert);

				if ((result == IddkResult.OK) && (iCamX509Cert.Data != IntPtr.Zero))
				{
					camX509Cert.Data = new byte[iCamX509Cert.DataSize];
					Marshal.Copy(iCamX509Cert.Data, camX509Cert.Data, 0, camX509Cert.Data.Length);
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Uploads new SSL certificate, which can be used over to LanveVex's secure HTTPS server.
		/// </summary>
		/// <param name="signedPfxCert">Deprecated (not used). User camera certificate exported through GetCameraCertificate()</param>
		/// <param name="encryptedPassword">LanveVex submitted password</param>
		/// <returns></returns>
		public IddkResult UpdateCameraCertificate(IddkDataBuffer signedPfxCert, IddkDataBuffer encryptedPassword)
		{
			IddkResult result = IddkResult.OK;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr1 = StructureToPtr(signedPfxCert);
				// Both descriptors and their data are laid out one after another in the pool and
				// stay valid through the native call. A null argument becomes an empty descriptor.
				IntPtr ptr2 = StructureToPtr(encryptedPassword);
				result = IddkNativeMethods.Iddk_UpdateCameraCertificate(m_hDevHandle, ptr1, ptr2);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Uploads nonvolatile information to an attached device.
		/// </summary>
		/// <param name="encryptedNonvolatile">Encrypted nonvolatile information uploaded from LanveVex's secure HTTPS server</param>
		/// <returns></returns>
		public IddkResult UpdateNonvolatileInfo(IddkDataBuffer encryptedNonvolatile)
		{
			IddkResult result = IddkResult.OK;

			try
			{
#pragma warning disable
				GetFirstPointerAddress(0);
				IntPtr ptr = IntPtr.Zero;
				// Null, missing or zero-length data passes IntPtr.Zero. The same rule applies to
				// volatileInfo in the encrypted getters below.
				if (encryptedNonvolatile != null && encryptedNonvolatile.Data != null && encryptedNonvolatile.Data.Length > 0)
				{
					ptr = StructureToPtr(encryptedNonvolatile);
				}
				result = IddkNativeMethods.Iddk_UpdateNonvolatileInfo(m_hDevHandle, ptr);
#pragma warning restore
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Get encrypted result image
		/// </summary>
		/// <param name="imageKind">Image acquisition mode of the camera(Face Mode or Standard Mode)</param>
		/// <param name="imageFormat">Image format of the result image</param>
		/// <param name="compressionQuality">JPEG compression quality</param>
		/// <param name="volatileInfo">Volatile information for encryption</param>
		/// <param name="encryptedImages">Returns encrypted images</param>
		/// <returns></returns>
		public IddkResult GetEncryptedResultImage(IddkImageKind imageKind, IddkImageFormat imageFormat, byte compressionQuality, IddkDataBuffer volatileInfo, List<IddkDataBuffer> encryptedImages)
		{
			IddkResult result = IddkResult.OK;
			IntPtr arrayStart = IntPtr.Zero;
			int arraySize = 0;
			if (encryptedImages == null)
				return IddkResult.InvalidParameter;
			encryptedImages.Clear();

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = IntPtr.Zero;
				if (volatileInfo != null && volatileInfo.Data != null && volatileInfo.Data.Length > 0)
				{
					ptr = StructureToPtr(volatileInfo);
				}
				result = IddkNativeMethods.Iddk_GetEncryptedResultImage(m_hDevHandle, imageKind, imageFormat, compressionQuality, ptr, out arrayStart, out arraySize);

				switch (result)
				{
					case IddkResult.OK:
					case IddkResult.SE_LeftFrameUnqualified:
					case IddkResult.SE_RightFrameUnqualified:
						if (arrayStart != IntPtr.Zero && arraySize > 0)
						{
							IddkDataBuffer image = null;
							for (int i = 0; i < arraySize; i++)
							{
								InternalIddkDataBuffer internalImage = new InternalIddkDataBuffer();
								internalImage = (InternalIddkDataBuffer)Marshal.PtrToStructure(
									new IntPtr(arrayStart.ToInt64() + i * Marshal.SizeOf(typeof(InternalIddkDataBuffer))),
									typeof(InternalIddkDataBuffer));
								image = null;
								if (internalImage.Data != IntPtr.Zero)
								{
									image = new IddkDataBuffer();
									image.Data = new byte[internalImage.DataSize];
									Marshal.Copy(internalImage.Data, image.Data, 0, internalImage.DataSize);
								}
								encryptedImages.Add(image);
							}
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Returns encrypted captured result ISO/IEC standard image.
		/// </summary>
		/// <param name="isoRevision">ISO standard revision</param>
		/// <param name="imageFormat">Recognized value for ISO revision 19794-6:2005 maps to filled #22 field and value for ISO revision 39794-6:2011 to #20-3</param>
		/// <param name="imageKind">Image kind for image quality field #7, the same as IddkImageKind</param>
		/// <param name="compressionQuality">The compression ratio of image data to image file size</param>
		/// <param name="eyeSubtype">Determines left or right eye containing iris image interested</param>
		/// <param name="isoImage">Returns the encrypted ISO/IEC standard image</param>
		/// <returns></returns>
		public IddkResult GetEncryptedResultIsoImage(IddkIsoRevision isoRevision, IddkImageFormat imageFormat, IddkImageKind imageKind, byte compressionQuality, IddkEyeSubtype eyeSubtype, IddkDataBuffer volatileInfo, IddkDataBuffer encryptedIsoImage)
		{
			IddkResult result = IddkResult.OK;
			if (encryptedIsoImage == null)
				return IddkResult.InvalidParameter;

			try
			{
				GetFirstPointerAddress(0);
				InternalIddkDataBuffer iIsoImage;
				IntPtr ptr = IntPtr.Zero;
				if (volatileInfo != null && volatileInfo.Data != null && volatileInfo.Data.Length > 0)
				{
					ptr = StructureToPtr(volatileInfo);
				}
				result = IddkNativeMethods.Iddk_GetEncryptedResultIsoImage(m_hDevHandle, isoRevision, imageFormat, imageKind, compressionQuality, eyeSubtype, ptr, out iIsoImage);

				switch (result)
				{
					case IddkResult.OK:
					case IddkResult.SE_LeftFrameUnqualified:
					case IddkResult.SE_RightFrameUnqualified:
						if (iIsoImage.Data != IntPtr.Zero)
						{
							encryptedIsoImage.Data = new byte[iIsoImage.DataSize];
							Marshal.Copy(iIsoImage.Data, encryptedIsoImage.Data, 0, encryptedIsoImage.Data.Length);
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Returns encrypted captured iris template
		/// </summary>
		/// <param name="encryptedTemplate">Returns encrypted iris template</param>
		/// <returns></returns>
		public IddkResult GetEncryptedResultTemplate(IddkDataBuffer volatileInfo, IddkDataBuffer encryptedTemplate)
		{
			IddkResult result = IddkResult.OK;
			InternalIddkDataBuffer iTemplate = new InternalIddkDataBuffer();
			if (encryptedTemplate == null)
				return IddkResult.InvalidParameter;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = IntPtr.Zero;
				if (volatileInfo != null && volatileInfo.Data != null && volatileInfo.Data.Length > 0)
				{
					ptr = StructureToPtr(volatileInfo);
				}
				result = IddkNativeMethods.Iddk_GetEncryptedResultTemplate(m_hDevHandle, ptr, out iTemplate);

				switch (result)
				{
					case IddkResult.OK:
					case IddkResult.SE_LeftFrameUnqualified:
					case IddkResult.SE_RightFrameUnqualified:
						if (iTemplate.Data != IntPtr.Zero)
						{
							encryptedTemplate.Data = new byte[iTemplate.DataSize];
							Marshal.Copy(iTemplate.Data, encryptedTemplate.Data, 0, encryptedTemplate.Data.Length);
						}
						break;
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Enrolls an encrypted iris templates.
		/// </summary>
		/// <param name="enrollId">The enrollee ID to be enrolled</param>
		/// <param name="encryptedTemplates">Encrypted iris templates</param>
		/// <returns></returns>
		public IddkResult EnrollEncryptedTemplate(string enrollId, IddkDataBuffer encryptedTemplates)
		{
			IddkResult result = IddkResult.OK;
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = StructureToPtr(encryptedTemplates);
				result = IddkNativeMethods.Iddk_EnrollEncryptedTemplate(m_hDevHandle, enrollId, ptr);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}

		/// <summary>
		/// Gets the enrollee's iris template.
		/// </summary>
		/// <param name="volatileInfo">Volatile information for encryption</param>
		/// <param name="enrollId">Enrollee ID</param>
		/// <param name="encryptedTemplate">Returns encrypted iris template</param>
		/// <returns></returns>
		public IddkResult GetEncryptedEnrolleeTemplate(IddkDataBuffer volatileInfo, string enrollId, IddkDataBuffer encryptedTemplate)
		{
			IddkResult result = IddkResult.OK;
			InternalIddkDataBuffer iTemplate = new InternalIddkDataBuffer();
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;
			if (encryptedTemplate == null)
				return IddkResult.InvalidParameter;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = IntPtr.Zero;
				if (volatileInfo != null && volatileInfo.Data != null && volatileInfo.Data.Length > 0)
				{
					ptr = StructureToPtr(volatileInfo);
				}

				result = IddkNativeMethods.Iddk_GetEncryptedEnrolleeTemplate(m_hDevHandle, ptr, enrollId, out iTemplate);
				if ((result == IddkResult.OK) && (iTemplate.Data != IntPtr.Zero))
				{
					encryptedTemplate.Data = new byte[iTemplate.DataSize];
					Marshal.Copy(iTemplate.Data, encryptedTemplate.Data, 0, encryptedTemplate.Data.Length);
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch (Exception)
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Compares an encrypted iris template with one iris template prestored in the database.
		/// </summary>
		/// <param name="encryptedTemplate">Pre-enrolled one iris template</param>
		/// <param name="distance">Returns the matching distance between both templates</param>
		/// <returns></returns>
		public IddkResult Compare11WithEncryptedTemplate(IddkDataBuffer encryptedTemplate, out float distance)
		{
			IddkResult result = IddkResult.OK;
			distance = 0;

			try
			{
				GetFirstPointerAddress(0);
				IntPtr ptr = StructureToPtr(encryptedTemplate);
				result = IddkNativeMethods.Iddk_Compare11WithEncryptedTemplate(m_hDevHandle, ptr, out distance);
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}
			return result;
		}
		#endregion Tamper-resistance APIs

		#region Miscellaneous APIs - admin
		/// <summary>
		/// Controls Led of the attached device.
		/// </summary>
		/// <param name="ledId">Determines LED</param>
		/// <param name="on">If ON</param>
		/// <param name="duration">milliseconds LED ON duration</param>
		/// <returns></returns>
		public IddkResult ControlLed(IddkLedId ledId, bool on, uint duration)
		{
			// The on flag crosses to native as byte 1 or 0.
			return IddkNativeMethods.Iddk_ControlLed(m_hDevHandle, ledId, (byte)(on == true ? 1 : 0), duration);
		}

		/// <summary>
		/// Controls Led of the attached device.
		/// </summary>
		/// <param name="ledId">Determines LED</param>
		/// <param name="on">LED ON if TRUE, LED OFF if FALSE</param>
		/// <param name="halfCycle">LED half cycle in milliseconds</param>
		/// <param name="duration">LED ON duration in milliseconds</param>
		/// <returns></returns>
		public IddkResult ControlBlinkingLed(IddkLedId ledId, bool on, uint halfCycle, uint duration)
		{
			return IddkNativeMethods.Iddk_ControlBlinkingLed(m_hDevHandle, ledId, (byte)(on == true ? 1 : 0), halfCycle, duration);
		}

		/// <summary>
		/// Enrolls an iris template as an administrator.
		/// </summary>
		/// <param name="enrollId">The enrollee ID to be enrolled as an administrator</param>
		/// <returns></returns>
		public IddkResult EnrollAsAdmin(string enrollId)
		{
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			return IddkNativeMethods.Iddk_EnrollAsAdmin(m_hDevHandle, enrollId);
		}

		/// <summary>
		/// Unenrolls a specific administrator.
		/// </summary>
		/// <param name="enrollId">The enrollee ID to be unenrolled as an administrator</param>
		/// <returns></returns>
		public IddkResult UnenrollAdmin(string enrollId)
		{
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			return IddkNativeMethods.Iddk_UnenrollAdmin(m_hDevHandle, enrollId);
		}

		/// <summary>
		/// Sets the role of an existing enrolled user.
		/// </summary>
		/// <param name="enrollId">The Enrollee ID to be configured</param>
		/// <param name="userRole">System role, 0 : Common user, 1 : Administrator</param>
		/// <returns></returns>
		public IddkResult SetUserRole(string enrollId, IddkSystemRole userRole)
		{
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			return IddkNativeMethods.Iddk_SetUserRole(m_hDevHandle, enrollId, userRole);
		}

		/// <summary>
		/// Username and password login.
		/// </summary>
		/// <param name="enrollId">The Enrollee ID to be used for login</param>
		/// <param name="sysRole">For which role of operation, 0 : Common user, 1 : Administrator</param>
		/// <returns></returns>
		public IddkResult Login(string enrollId, IddkSystemRole sysRole)
		{
			if (!CheckAsciiAlphaNum(enrollId))
				return IddkResult.InvalidParameter;

			return IddkNativeMethods.Iddk_Login(m_hDevHandle, enrollId, sysRole);
		}

		/// <summary>
		/// For logout
		/// </summary>
		/// <returns></returns>
		public IddkResult Logout()
		{
			return IddkNativeMethods.Iddk_Logout(m_hDevHandle);
		}

		/// <summary>
		/// Gets information about the administrator gallery.
		/// It contains IDs of the administrator.
		/// </summary>
		/// <param name="enrollIds">Returns name array of the administrator IDs</param>
		/// <param name="numberOfEnrollIds">Returns number of the administrator IDs</param>
		/// <param name="numberOfUsedSlots">Returns total number of the used slots for iris templates</param>
		/// <param name="numberOfMaxSlots">Returns maximum number of slots for iris templates</param>
		/// <returns></returns>
		public IddkResult GetAdminGalleryInfo(List<string> enrollIds, IddkInteger numberOfEnrollIds, IddkInteger numberOfUsedSlots, IddkInteger numberOfMaxSlots)
		{
			IddkResult result = IddkResult.OK;
			IntPtr arrayStart = IntPtr.Zero;
			int arraySize = 0;
			int usedSlots = 0;
			int maxSlots = 0;
			if (enrollIds == null && numberOfEnrollIds == null && numberOfUsedSlots == null && numberOfMaxSlots == null)
				return IddkResult.InvalidParameter;

			try
			{
				if (enrollIds == null)
				{
					result = IddkNativeMethods.Iddk_GetAdminGalleryInfo(m_hDevHandle, ref arrayStart, out arraySize, out usedSlots, out maxSlots);
				}
				else
				{
					enrollIds.Clear();
					arrayStart = new IntPtr();
					result = IddkNativeMethods.Iddk_GetAdminGalleryInfo(m_hDevHandle, ref arrayStart, out arraySize, out usedSlots, out maxSlots);
				}

				if (result == IddkResult.OK)
				{
					if (enrollIds != null && arrayStart != IntPtr.Zero && arraySize > 0)
					{
						int ptrSize = Marshal.SizeOf(IntPtr.Zero);
						for (int i = 0; i < arraySize; i++)
						{
							long ptrValue = 0;

							if (ptrSize == 4)
							{
								ptrValue = Marshal.ReadInt32(arrayStart, i * ptrSize);
							}
							else if (ptrSize == 8)
							{
								ptrValue = Marshal.ReadInt64(arrayStart, i * ptrSize);
							}

							IntPtr ptr = new IntPtr(ptrValue);
							byte[] bufferBytes = new byte[MAX_ID_LENGTH];

							if (ptr != IntPtr.Zero)
							{
								Marshal.Copy(ptr, bufferBytes, 0, MAX_ID_LENGTH);
								int j;
								for (j = 0; ((bufferBytes[j] != 0x00) && (j < MAX_ID_LENGTH)); j++) ;

								Encoding enc = Encoding.ASCII;
								enrollIds.Add(enc.GetString(bufferBytes, 0, j));
							}
							else
							{
								enrollIds.Add("");
								result = IddkResult.InvalidMemory;
								break;
							}
						}
					}

					if (numberOfUsedSlots != null)
					{
						numberOfUsedSlots.Value = usedSlots;
					}
					if (numberOfMaxSlots != null)
					{
						numberOfMaxSlots.Value = maxSlots;
					}
					if (numberOfEnrollIds != null)
					{
						numberOfEnrollIds.Value = arraySize;
					}
				}
			}
			catch (OutOfMemoryException)
			{
				result = IddkResult.MemoryAllocationFailed;
			}
			catch
			{
				result = IddkResult.UnexpectedError;
			}

			return result;
		}

		/// <summary>
		/// Lock device
		/// </summary>
		/// <returns></returns>
		public IddkResult LockDevice()
		{
			return IddkNativeMethods.Iddk_LockDevice(m_hDevHandle);
		}

		/// <summary>
		/// Unlock device
		/// </summary>
		/// <returns></returns>
		public IddkResult UnlockDevice()
		{
			return IddkNativeMethods.Iddk_UnlockDevice(m_hDevHandle);
		}

		/// <summary>
		/// Factory reset
		/// </summary>
		/// <param name="deleteCustCert">Customer certificate deleted if TRUE, Otherwise FALSE</param>
		/// <param name="regenCamCert">Camera certificate regenerated if TRUE, Otherwise FALSE</param>
		/// <returns></returns>
		public IddkResult ResetCertificates(bool deleteCustCert, bool regenCamCert)
		{
			return IddkNativeMethods.Iddk_ResetCertificates(m_hDevHandle, (byte)(deleteCustCert == true ? 1 : 0), (byte)(regenCamCert == true ? 1 : 0));
		}

		/// <summary>
		/// Sleep / Wake up the device
		/// </summary>
		/// <returns></returns>
		public IddkResult SleepDevice(IddkSleepCode sleepCode, uint sleepArg)
		{
			return IddkNativeMethods.Iddk_SleepDevice(m_hDevHandle, sleepCode, sleepArg);
		}

		/// <summary>
		/// Recovery from tamper code, 
		/// </summary>
		/// <returns></returns>
		public IddkResult Recovery(IddkRecoveryCode code)
		{
			return IddkNativeMethods.Iddk_Recovery(m_hDevHandle, code);
		}
		#endregion Miscellaneous APIs

		#region special methods
		/// <summary>
		/// convert an iris image object to internal structure pointer
		/// </summary>
		/// <param name="lanvevexImage"></param>
		/// <returns></returns>
		static IntPtr ImageStructureToPtr(IddkImage lanvevexImage)
		{
			IntPtr ptr = IntPtr.Zero;
			InternalIddkImage internalImage = new InternalIddkImage();
			if (lanvevexImage != null && lanvevexImage.ImageData != null)
			{
				internalImage.ImageDataLen = lanvevexImage.ImageData.Length;
				// Kind and format are cast to single bytes, so enum values above 255 would be
				// truncated.
				internalImage.ImageFormat = (byte)lanvevexImage.ImageFormat;
				internalImage.ImageKind = (byte)lanvevexImage.ImageKind;
				internalImage.ImageHeight = lanvevexImage.ImageHeight;
				internalImage.ImageWidth = lanvevexImage.ImageWidth;
				internalImage.ImageData = GetNextPointerAddress(internalImage.ImageDataLen);
				Marshal.Copy(lanvevexImage.ImageData, 0, internalImage.ImageData, internalImage.ImageDataLen);
			}
			else
			{
				internalImage.ImageDataLen = 0;
				internalImage.ImageFormat = 0;
				internalImage.ImageKind = 0;
				internalImage.ImageHeight = 0;
				internalImage.ImageWidth = 0;
				internalImage.ImageData = IntPtr.Zero;
			}
			// The struct is placed after its data block, and both stay valid until the next pool
			// reset. A null image or null data still yields a pointer to a zeroed struct, never
			// IntPtr.Zero.
			ptr = GetNextPointerAddress(Marshal.SizeOf(internalImage));
			Marshal.StructureToPtr(internalImage, ptr, true);

			return ptr;
		}

		/// <summary>
		/// convert data buffer object to internal structure pointer
		/// </summary>
		/// <param name="dataBuffer"></param>
		/// <returns></returns>
		static IntPtr StructureToPtr(IddkDataBuffer dataBuffer)
		{
			// Copies the managed bytes into the pool, then places the descriptor after them.
			// Example: after a reset, a 1000-byte template occupies offsets 0 to 999 and its
			// descriptor starts at offset 1000. A null buffer or null Data yields a descriptor
			// with size 0 and a null data pointer, never IntPtr.Zero.
			IntPtr ptr = IntPtr.Zero;
			InternalIddkDataBuffer internalDataBuffer = new InternalIddkDataBuffer();
			if (dataBuffer != null && dataBuffer.Data != null)
			{
				internalDataBuffer.DataSize = dataBuffer.Data.Length;
				internalDataBuffer.Data = GetNextPointerAddress(dataBuffer.Data.Length);
				Marshal.Copy(dataBuffer.Data, 0, internalDataBuffer.Data, internalDataBuffer.DataSize);
			}
			else
			{
				internalDataBuffer.DataSize = 0;
				internalDataBuffer.Data = IntPtr.Zero;
			}
			ptr = GetNextPointerAddress(Marshal.SizeOf(internalDataBuffer));
			Marshal.StructureToPtr(internalDataBuffer, ptr, true);

			return ptr;
		}
		#endregion method specifying.
		#region property
		/// <summary>
		/// to access device handle of Iddk2000Device.
		/// </summary>
		/// <returns></returns>
		protected IntPtr m_hDevHandle = IntPtr.Zero;
		#endregion
	}
}
