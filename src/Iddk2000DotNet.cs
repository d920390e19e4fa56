using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace Iddk2000DotNet
{
    // Error codes returned by IDDK functions.
    public enum IddkResult
    {
        OK = 0,                                     // Successful

        // Generic Errors
        Failed = 0x1,                               // Generic failure
        DeviceNotFound = IddkResult.Failed + 0x1,   // Device is not found
        DeviceOpenFailed = IddkResult.Failed + 0x2, // Error occurred when opening the device
        DeviceNotOpen = IddkResult.Failed + 0x3,    // Device is not open
        DeviceAlreadyOpen = IddkResult.Failed + 0x4,// Device is already open
        DeviceAccessDenied = IddkResult.Failed + 0x5,// Access to device is denied
        TooManyOpenDevices = IddkResult.Failed + 0x6,// Too many open devices
        DeviceIOFailed = IddkResult.Failed + 0x7,   // Device IO failure
        DeviceIOTimeout = IddkResult.Failed + 0x8,  // Device IO timeout
        DeviceIODataInvalid = IddkResult.Failed + 0x9,// Device IO data invalid

        UnsupportedImageFormat = IddkResult.Failed + 0xA,  // Unsupported image format
        MemoryAllocationFailed = IddkResult.Failed + 0xB,  // Memory allocation failed
        InvalidMemory = IddkResult.Failed + 0xC,    // Invalid memory
        InvalidHandle = IddkResult.Failed + 0xD,    // Invalid handle
        InvalidParameter = IddkResult.Failed + 0xE, // Invalid parameter
        AuthenFailed = IddkResult.Failed + 0xF,     // Authentication failed
        NotEnoughBuffer = IddkResult.Failed + 0x10, // Buffer is too small
        VersionIncompatible = IddkResult.Failed + 0x11,// Component versions are incompatible
        ThreadFailed = IddkResult.Failed + 0x12,

        UnsupportedCommand = IddkResult.Failed + 0x13,// Unsupport command.
        ImageCorrupted = IddkResult.Failed + 0x14,  // Iris Image is corrupted.
        WrongEyeSubtype = IddkResult.Failed + 0x15, // Not Right or Left image
        UnknownDevice = IddkResult.Failed + 0x16,   // Unknown device

        UnexpectedError = 0xFF,			                // Unexpected internal error

        // Device module Errors
        DEV_OutOfMemory = 0x1001,                   // Run out memory
        DEV_NotEnoughMemory = IddkResult.DEV_OutOfMemory + 0x1, // Available memory is not enough to allocate
        DEV_InsufficientBuffer = IddkResult.DEV_OutOfMemory + 0x2,// Insufficient buffer

        DEV_InvalidLicense = 0x1004,                // Invalid license
        DEV_IOFailed = IddkResult.DEV_InvalidLicense + 0x1,     // I/O failure
        DEV_ModuleNotFound = IddkResult.DEV_InvalidLicense + 0x2,// Dynamic link library is not found
        DEV_ProcNotFound = IddkResult.DEV_InvalidLicense + 0x3, // Invalid procedure address
        DEV_BadData = IddkResult.DEV_InvalidLicense + 0x4,      // Invalid data in device
        DEV_FunctionDisabled = IddkResult.DEV_InvalidLicense + 0x5,//Device function is disabled
        DEV_Locked = IddkResult.DEV_InvalidLicense + 0x6,       // DEV_Locked
        DEV_Busy = IddkResult.DEV_InvalidLicense + 0x7,         // Device is busy
        DEV_RuntimeException = 0x10FF,              // Common exception occurred in Device API

        // Security module Errors
        SEC_Failed = 0x2001,                        // Common security error
        SEC_InitFailed = IddkResult.SEC_Failed + 0x1,   // Initialization failed
        SEC_WrongPassword = IddkResult.SEC_Failed + 0x2,// Password error (e.g. the password saved in device flash is not correct)
        SEC_BadLen = IddkResult.SEC_Failed + 0x3,   // Bad data length
        SEC_BadData = IddkResult.SEC_Failed + 0x4,  // Bad data
        SEC_BadAlg = IddkResult.SEC_Failed + 0x5,   // Unsupported encryption/decryption/authentication/hash/key generation/password authentication/
                                                    // Digital signature algorithm
        SEC_BadKey = IddkResult.SEC_Failed + 0x6,   // Bad AES(128-bit,192-bit,256-bit) key
        SEC_BadSig = IddkResult.SEC_Failed + 0x7,   // Bad signature
        SEC_EncryptError = IddkResult.SEC_Failed + 0x8, // Encryption algorithm error
        SEC_DecryptError = IddkResult.SEC_Failed + 0x9, // Decryption algorithm error
        SEC_ImportError = IddkResult.SEC_Failed + 0xA,  // The key importing function input key type is incorrect
        SEC_ExportError = IddkResult.SEC_Failed + 0xB,  // The key exporting function output key type is incorrect
        SEC_KeyGenError = IddkResult.SEC_Failed + 0xC,  // Failed in generating session key, authentication key, or public/private key pair for
                                                        // Diffie-Hellman Key Agreement or RSA asymmetric encryption
        SEC_HashError = IddkResult.SEC_Failed + 0xD,    // Failed in computing Hash value of data
        SEC_SigError = IddkResult.SEC_Failed + 0xE, // Failed in generating/verifying digital signature
        SEC_PrivilegeRestricted = IddkResult.SEC_Failed + 0xF,//Already login and user privilege is restricted

        // Sensor module Errors
        SE_NotInit = 0x3001,                        // Sensor subsystem has not been initialized.
        SE_NoCam = IddkResult.SE_NotInit + 0x1,     // No camera is available.
        SE_StartStopCaptureFailed = IddkResult.SE_NotInit + 0x2,// Start or Stop capturing failed.
        SE_QMFailed = IddkResult.SE_NotInit + 0x3,  // Quality Metric Calculation failed.
        SE_NoFrameAvailable = IddkResult.SE_NotInit + 0x4,      // Unable to acquire frame from camera during capturing process.
        SE_NoQualifiedFrame = IddkResult.SE_NotInit + 0x5,      // No qualified frame (Streaming process completed prior to finding qualified frame).
        SE_RightFrameUnqualified = IddkResult.SE_NotInit + 0x6, // Right eye image is unqualified.
        SE_LeftFrameUnqualified = IddkResult.SE_NotInit + 0x7,  // Left eye frame is unqualified.
        SE_CompressionFailed = IddkResult.SE_NotInit + 0x8,     // Compression of Images failed.

        // Gallery module Errors
        GAL_NotInitialized = 0x4001,                // Gallery is not initialized
        GAL_LoadFailed = IddkResult.GAL_NotInitialized+0x1,     // Failed to load iris template file
        GAL_Empty = IddkResult.GAL_NotInitialized+0x2,          // Gallery is empty
        GAL_Full = IddkResult.GAL_NotInitialized+0x3,           // Gallery is full
        GAL_IdNotExist = IddkResult.GAL_NotInitialized+0x4,     // ID is not in gallery
        GAL_IdNotEnoughSlot = IddkResult.GAL_NotInitialized+0x5,//Insufficient gallery slot for new ID
        GAL_NotEnoughSlot = IddkResult.GAL_NotInitialized+0x6, // Insufficient gallery slot
        GAL_IdSlotFull = IddkResult.GAL_NotInitialized+0x7,     // Maximum templates for this ID was reached
        GAL_EnrollDuplicated = IddkResult.GAL_NotInitialized+0x8,	//Duplicated enrollment

        // Iris Template Data Error
        TPL_Unavailable = 0x5001,                   // Iris template is unavailable
        TPL_Corrupted = IddkResult.TPL_Unavailable+0x1,         // Iris Template is corrupted
        TPL_GenerationFailed = IddkResult.TPL_Unavailable+0x2,  // Iris Template generation failed
        TPL_ComparisonFailed = IddkResult.TPL_Unavailable+0x3,  // Iris Template comparison failed
        TPL_TypeInvalid = IddkResult.TPL_Unavailable+0x4,       // Iris Template type invalid

        // Algorithm DLL file error
        ALG_VersionInvalid = 0x6001,                // Invalid algorithm version
        ALG_Failed = IddkResult.ALG_VersionInvalid+0x1,         // Failed to run algorithm.
        ALG_NotInit = IddkResult.ALG_VersionInvalid+0x2,        // Algorithm is not initialized.
    }


    public enum IddkSleepCode
    {
        Standby = 0x1,	// Enter Standby Mode
        Sleep = 0x2,	// Enter Sleep Mode
        DeepSleep = 0x4,	// Enter Deep Sleep Mode (Not supported for now)
    }


    public enum IddkSystemRole
    {
        Admin = 0x0,    // Admin privilege
        SuperUser = 0x1,// Super User privilege
        User = 0x2,     // General User privilege
    }


    // Maps to structure IDDK_CONFIG in IddkTypes.h.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct InternalIddkConfig
    {
        public IddkCommStd CommStd;
        public byte EnableLog;
        public Int32 UartBaudrate;
        public IddkFlowControl UartFlowControl;
        public byte ResetOnOpenDevice;
    }


    // Maps to struct IDDK_DATABUFFER in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct InternalIddkDataBuffer
    {
        public Int32 DataSize;		// Size, in bytes, of data.
        public IntPtr Data;	// Byte array containing data. Array pointed is allocated by SDK, and needs to be released using IDDK_ReleaseDataBuffer().
    }


    // Maps to struct IDDK_IMAGE in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct InternalIddkImage
    {
        public byte ImageKind;		// Iris (right/left) or face image
        public byte ImageFormat;			// Format of image data
        public Int32 ImageWidth;			// Image width
        public Int32 ImageHeight;		// Image height
        public IntPtr ImageData;		// Image data pointer (pointer allocated by SDK)
        public Int32 ImageDataLen;		// Buffer image length
    }

    // Communication standard between the SDK and the device.
    public enum IddkCommStd
    {
        Usb = 0x0,      // USB
        Uart = 0x1,     // UART (serial line)
    }


    // Flow control of the UART communication.
    public enum IddkFlowControl
    {
        None = 0x0,     // No flow control
    }


    // Image kind (image type of ISO/IEC 19794-6:2011).
    public enum IddkImageKind
    {
        K2 = 0x2,       // VGA image: the whole sensor frame
    }


    // Format of image data.
    public enum IddkImageFormat
    {
        MonoRaw = 0x2,      // 8-bit monochrome pixels, row by row
        MonoJpeg2000 = 0xA, // Monochrome JPEG 2000
    }


    public enum IddkEyeSubtype
    {
        Right = 0x1,    // Right eye
        Left = 0x2,     // Left eye
    }


    public enum IddkIsoRevision
    {
        Iso2005 = 0x1,  // ISO/IEC 19794-6:2005
        Iso2011 = 0x2,  // ISO/IEC 19794-6:2011
    }


    public enum IddkCaptureMode
    {
        FrameBased = 0x1,   // Capture ends after the number of frames given by captureModeParam
    }


    public enum IddkQualityMode
    {
        Normal = 0x1,   // Result derived from frames of normal quality
    }


    public enum IddkCaptureOperationMode
    {
        AutoCapture = 0x1,  // The camera prepares the results itself when the capture is complete
        StartOnly = 0x2,    // The capture only takes frames: OperateCapture prepares the results
    }


    public enum IddkCaptureStatus
    {
        Idle = 0x0,         // No capture
        Capturing = 0x1,    // Capture is going on
        Complete = 0x2,     // Capture is complete
        Abort = 0x3,        // Capture was aborted
    }


    public enum IddkLedId
    {
        Green = 0x1,    // Green indicator LED
        Red = 0x2,      // Red indicator LED
    }


    public enum IddkRecoveryCode
    {
        Camera = 0x1,   // Stop the capture and clear its results
        Gallery = 0x2,  // Bring the gallery back to what was committed
    }


    // Called back with the stream images and the status of a capture.
    public delegate void IDDKCAPTUREPROC(object sender, List<IddkImage> images, IddkCaptureStatus captureStatus, IddkResult result);


    // IddkApi configuration parameters, see InternalIddkConfig.
    public class IddkConfig
    {
        public IddkCommStd CommStd;             // Communication standard
        public bool EnableLog;                  // Log device actions
        public int UartBaudrate;                // UART baudrate
        public IddkFlowControl UartFlowControl; // UART flow control
        public bool ResetOnOpenDevice;          // Reset the device when it is opened
    }


    // Maps to struct IDDK_DEVICE_CONFIG in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IddkDeviceConfig
    {
        public bool EnableStream;   // Stream images while capturing
    }


    // Maps to struct IDDK_DEVICE_INFO in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class IddkDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SerialNumber;     // Serial number of the device
    }


    // Integer value returned by a call.
    public class IddkInteger
    {
        public int Value;
    }


    // Iris image, see InternalIddkImage.
    public class IddkImage
    {
        public IddkImageKind ImageKind;     // Image kind
        public IddkImageFormat ImageFormat; // Format of image data
        public int ImageWidth;              // Image width
        public int ImageHeight;             // Image height
        public byte[] ImageData;            // Image data
    }


    // Data buffer, see InternalIddkDataBuffer.
    public class IddkDataBuffer
    {
        public byte[] Data;
    }


    // Maps to struct IDDK_IRIS_QUALITY in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IddkIrisQuality
    {
        public int TotalScore;  // Quality score, 0 to 100
        public int UsableArea;  // Usable area of the image, in percent
    }


    // Maps to struct IDDK_COMPARISON_RESULT in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class IddkComparisonResult
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string EnrollId;     // Enrollee ID
        public float Distance;      // Matching distance
    }


    // Maps to struct IDDK_TEMPLATE_INFO in IddkTypes.h
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class IddkTemplateInfo
    {
        public IddkEyeSubtype EyeSubtype;   // Eye of the iris template
    }
}
