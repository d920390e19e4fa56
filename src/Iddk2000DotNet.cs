using System;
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
}
