using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Values are HRESULTs returned by WinVerifyTrust, so the underlying type is uint; casting the
    /// returned int keeps the high bit set for failure codes.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        // The following are success codes.
        Success                     = 0x00000000,

        // The following are win32 error codes.
        ProviderUnknown             = 0x800b0001, // Trust provider is not recognized on this system
        ActionUnknown               = 0x800b0002, // Trust provider does not support the specified action
        SubjectFormUnknown          = 0x800b0003, // Trust provider does not support the form specified for the subject
        SubjectNotTrusted           = 0x800b0004, // Subject failed the specified verification action
        ErrorWithWinTrust           = 0x800b0100, // Some problem occurred with WinTrust (other than not trusting the signature)
    }

    /// <summary>
    /// A set of flags that specifies whether to check the revocation status of a
    /// signing certificate.
    /// </summary>
    internal enum WinTrustDataRevocationChecks : uint
    {
        // The following values are supported.
        None            = 0x00000000,   // Do not perform revocation checks.
        /// <summary>
        /// Checking revocation for the whole chain may need network access to fetch revocation
        /// data.
        /// </summary>
        WholeChain      = 0x00000001,   // Check revocation status for entire certificate chain.
    }

    /// <summary>
    /// Set to indicate how to handle the trust state information. This member can be one of 
    /// the following values:
    ///     * WTD_STATEACTION_CLOSE = Frees the resources allocated during the state data 
    ///       creation. Call this member as the final step in an application verification process.
    /// </summary>
    internal enum WinTrustDataStateAction : uint
    {
        Ignore          = 0x00000000,
        Verify          = 0x00000001,
        /// <summary>
        /// A Verify call that keeps state data must be followed by a Close call with the same data,
        /// or the state is not freed.
        /// </summary>
        Close           = 0x00000002,
        AutoCache       = 0x00000003,
        AutoCacheFlush  = 0x00000004,
    }
    
    /// <summary>
    /// Set to indicate the level of user interaction to display during signature verification. 
    /// This member can be one of the following values.
    /// </summary>
    internal enum WinTrustDataUIChoice : uint
    {
        All             = 0x00000001,
        /// <summary>
        /// None shows no dialogs, which a tool checking files without a user present relies on.
        /// </summary>
        None            = 0x00000002,
        NoBad           = 0x00000003,
        NoGood          = 0x00000004,
    }

    /// <summary>
    /// Set to specify whether verification should be performed during installation (typically 
    /// when run from a CD-ROM) or execution (typically when run from a network). This member 
    /// can be one of the following values:
    ///     * WTD_UICONTEXT_EXECUTE = Verification is being performed before the binary is 
    ///       run. This is the most common scenario.
    ///     * WTD_UICONTEXT_INSTALL = Verification is being performed during the installation 
    ///       of the binary.
    /// </summary>
    internal enum WinTrustDataUIContext : uint
    {
        /// <summary>
        /// These are native values and must match the Windows definitions exactly, since the struct
        /// is passed to WinTrust as is.
        /// </summary>
        Execute = 0x00000000,
        Install = 0x00000001,
    }

    /// <summary>
    /// Checks a file's Authenticode signature through wintrust.dll, which is found only on Windows.
    /// </summary>
    internal static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private static readonly IntPtr NoWindow = new IntPtr(-1);
        private const uint ChoiceFile = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string FilePath;
            public IntPtr FileHandle = IntPtr.Zero;
            public IntPtr KnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData = IntPtr.Zero;
            public IntPtr SIPClientData = IntPtr.Zero;
            public WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
            public WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
            public uint UnionChoice = ChoiceFile;
            public IntPtr FileInfo;
            public WinTrustDataStateAction StateAction = WinTrustDataStateAction.Verify;
            public IntPtr StateData = IntPtr.Zero;
            public string URLReference = null;
            public uint ProvFlags = 0;
            public WinTrustDataUIContext UIContext = WinTrustDataUIContext.Execute;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, [In, Out] WinTrustData data);

        /// <summary>
        /// True when the signature verifies and the signer is MellaDor; false for an unsigned file
        /// or any failure.
        /// </summary>
        internal static bool VerifyHPSignature(string filePath)
        {
            IntPtr fileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(new WinTrustFileInfo { FilePath = filePath }, fileInfo, false);
            try
            {
                WinTrustData data = new WinTrustData { FileInfo = fileInfo };
                WinVerifyTrustResult result = WinVerifyTrust(NoWindow, GenericVerifyV2, data);
                data.StateAction = WinTrustDataStateAction.Close;
                WinVerifyTrust(NoWindow, GenericVerifyV2, data);

                return result == WinVerifyTrustResult.Success &&
                    X509Certificate.CreateFromSignedFile(filePath).Subject.Contains("O=MellaDor");
            }
            catch
            {
                return false;
            }
            finally
            {
                Marshal.DestroyStructure(fileInfo, typeof(WinTrustFileInfo));
                Marshal.FreeCoTaskMem(fileInfo);
            }
        }
    }
}
