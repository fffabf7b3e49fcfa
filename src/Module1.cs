/*
 * Exposes functions from ush.dll and a few C runtime routines to managed code, and wraps the
 * ush.dll calls in static methods that turn native status codes into bool or int results. Two
 * static fields hold the shared state: the device wrappers read gCvHandle on every call, so it
 * must hold an open handle before they run, and most wrappers record their last native code in
 * gUshReturnCode for ush_get_return_code to return. ush_close, ush_enable_only_radio_mode_volatile
 * and ush_reboot do not update that field.
 */
using System.Runtime.InteropServices;
using System.Security;

//Provide managed wrappers for native unmanaged methods.
internal partial class Module1
{
    // The shared handle of the wrappers. The library's caller sets it, typically to what
    // ush_open_handle returns; nothing in the library sets it.
    internal static uint gCvHandle;

    // The last native code saved by a wrapper, read by ush_get_return_code.
    internal static uint gUshReturnCode;

    #region Native methods

    /// <summary>
    /// A bool parameter marshals by default as a 4-byte Win32 BOOL; ush_initialize passes true and
    /// ush_uninitialize passes false.
    /// </summary>
    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint ush_init(bool bInit);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_reboot_to_ush();

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint CSS_SetCVOnlyRadioModeVolatile(byte enable);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint cv_diag_get_antenna_status(uint cvHandle, uint* result);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_set_radio_present(uint cvHandle, byte present);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_enable_and_lock_radio(uint cvHandle, byte lockRadio);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_enable_fingerprint(uint cvHandle, byte bFingerprint);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_enable_smartcard(uint cvHandle, byte smartcard);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint cv_diag_grp_test(uint cvHandle, uint grpIndex, td_cv_diag_cmd_grp_status* pCmdGrpStatus);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint cv_get_status(uint cvHandle, uint dataId, void* pData);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_close(uint cvHandle);

    /// <summary>
    /// Writes the new handle through pCvHandle; ush_open_handle passes null for the app id, user id
    /// and passphrase pointers.
    /// </summary>
    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint cv_open(uint ush_id, td_cv_app_id* pApp_id, td_cv_user_id* pUser_id, td_cv_obj_value_passphrase* pPassphrase, /*out*/uint* pCvHandle);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe ulong strlen(sbyte* str);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strcpy(sbyte* dest, sbyte* src);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint cv_enable_radio(uint cvHandle, byte radio);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void BIP_SetVersion(td_cv_version version);

    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint cv_get_ush_ver(uint ush_id, uint cmd, byte* arg);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memcpy(void* dst, void* src, ulong count);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe long _time64(long* timeptr);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double _difftime64(long time1, long time2);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memset(void* dst, int value, ulong count);

    /// <summary>
    /// The caller must pass a pointer to a td_cv_diag_cmd_ind_status that the native call fills in.
    /// </summary>
    [DllImport("ush.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint cv_diag_ind_test(uint cvHandle, uint cvApp, uint cmdId, /*[out]*/td_cv_diag_cmd_ind_status* pCmdIndStatus);

    #endregion

    #region Managed wrappers

    /// <summary>
    /// Returns time1 minus time2 in seconds as a double, as the C runtime's _difftime64 does; for
    /// example, 100 and 40 give 60.0.
    /// </summary>
    internal static double ush_difftime64(long time1, long time2)
    {
        return _difftime64(time1, time2);
    }

    /// <summary>
    /// Returns the current time from the C runtime. It also stores that time at timeptr when
    /// timeptr is not null.
    /// </summary>
    internal static unsafe long ush_time64(long* timeptr)
    {
        return _time64(timeptr);
    }

    /// <summary>
    /// Returns whatever code the last recording wrapper stored. If ush_close, ush_reboot or
    /// ush_enable_only_radio_mode_volatile ran after that wrapper, their codes are not reflected
    /// here.
    /// </summary>
    internal static uint ush_get_return_code()
    {
        return gUshReturnCode;
    }

    /// <summary>
    /// Sends the enable flag for the radio to the handle in gCvHandle and returns true only when
    /// the native code is 0.
    /// </summary>
    internal static bool ush_enable_radio(uint radio)
    {
        uint ushReturnCode;
        bool return_code;
        uint cvHandle = gCvHandle;
        return_code = true;

        // The cast keeps only the low 8 bits in an unchecked build, so a value such as 0x100 is
        // sent as 0 while 0x101 is sent as 1.
        ushReturnCode = cv_enable_radio(cvHandle, (byte)radio);
        gUshReturnCode = ushReturnCode;
        if (ushReturnCode != 0)
        {
            return_code = false;
        }
        return return_code;
    }

    internal static bool ush_initialize()
    {
        uint ushReturnCode = ush_init(true);
        gUshReturnCode = ushReturnCode;
        bool return_code;
        // Both 0 and 0x50 count as success, and either code is still stored in gUshReturnCode.
        if (ushReturnCode == 0 || ushReturnCode == 0x50)
        {
            return_code = true;
        }
        else
        {
            return_code = false;
        }
        return return_code;
    }

    /// <summary>
    /// Opens a new handle with no app id, user id or passphrase and returns it, or 0 when cv_open
    /// fails. The native code is kept in gUshReturnCode; gCvHandle is not touched.
    /// </summary>
    internal static unsafe uint ush_open_handle()
    {
        uint ushReturnCode;
        uint cvHandle = 0;

        ushReturnCode = cv_open(0, null, null, null, &cvHandle);
        gUshReturnCode = ushReturnCode;
        if (ushReturnCode != 0)
        {
            cvHandle = 0;
        }
        return cvHandle;
    }

    /// <summary>
    /// Checks that a handle can be opened by opening one and closing it straight away; gCvHandle is
    /// left as it was.
    /// </summary>
    internal static bool ush_check_cv_handle()
    {
        bool return_code;
        uint cvHandle = ush_open_handle();
        if (cvHandle == 0)
        {
            return_code = false;
        }
        else
        {
            // ush_close does not store its code, so gUshReturnCode still holds cv_open's code of 0
            // after a success.
            ush_close(cvHandle);
            return_code = true;
        }
        return return_code;
    }

    internal static bool ush_uninitialize()
    {
        bool return_code;
        uint ushReturnCode = ush_init(false);
        gUshReturnCode = ushReturnCode;
        // Unlike ush_initialize, only 0 counts as success here.
        if (ushReturnCode == 0)
        {
            return_code = true;
        }
        else
        {
            return_code = false;
        }
        return return_code;
    }

    /// <summary>
    /// Returns the native code directly without storing it in gUshReturnCode.
    /// </summary>
    internal static uint ush_close(uint cvHandle)
    {
        uint ushReturnCode;
        // A handle of 0 means "close the shared one", so ush_close(0) closes gCvHandle; gCvHandle
        // itself is not reset afterwards.
        if (cvHandle == 0)
        {
            ushReturnCode = cv_close(gCvHandle);
        }
        else
        {
            ushReturnCode = cv_close(cvHandle);
        }
        return ushReturnCode;
    }

    /// <summary>
    /// Turns on each device whose bit is set in enableMsk, in this order: smartcard (0x2), radio
    /// (0x1), fingerprint (0x4), then radio lock (0x40). Other bits, such as 0x8, are ignored.
    /// </summary>
    internal static bool ush_enable_devices(uint enableMsk)
    {
        uint ushReturnCode;
        bool return_code;
        uint cvHandle = gCvHandle;
        // Starts as true, so a mask with none of the four bits makes no native call, returns true
        // and leaves gUshReturnCode unchanged.
        return_code = true;

        if ((enableMsk & 0x2) != 0)    //smartcard
        {
            ushReturnCode = cv_enable_smartcard(cvHandle, 1);
            // A failure does not stop the later calls, and each call overwrites gUshReturnCode.
            // With mask 0x3, if the smartcard call fails and the radio call returns 0, the method
            // returns false but gUshReturnCode ends as 0.
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        if ((enableMsk & 0x1) != 0)    //radio
        {
            ushReturnCode = cv_enable_radio(cvHandle, 1);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        if ((enableMsk & 0x4) != 0)    //fingerprint
        {
            ushReturnCode = cv_enable_fingerprint(cvHandle, 1);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        // This runs after the plain radio call, so a mask of 0x41 sends cv_enable_radio first and
        // then cv_enable_and_lock_radio.
        if ((enableMsk & 0x40) != 0)   //radio lock
        {
            ushReturnCode = cv_enable_and_lock_radio(cvHandle, 1);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        return return_code;
    }

    /// <summary>
    /// Same bit layout and order as ush_enable_devices, with each flag sent as 0.
    /// The same rules apply to empty masks and to gUshReturnCode.
    /// </summary>
    internal static bool ush_disable_devices(uint disableMsk)
    {
        uint ushReturnCode;
        bool return_code;
        // The handle is read once, so every call in this method uses the same handle.
        uint cvHandle = gCvHandle;
        return_code = true;

        if ((disableMsk & 0x2) != 0)   //smartcard
        {
            ushReturnCode = cv_enable_smartcard(cvHandle, 0);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        if ((disableMsk & 0x1) != 0)   //radio
        {
            ushReturnCode = cv_enable_radio(cvHandle, 0);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        if ((disableMsk & 0x4) != 0)   //fingerprint
        {
            ushReturnCode = cv_enable_fingerprint(cvHandle, 0);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        if ((disableMsk & 0x40) != 0)  //radio lock
        {
            // This is the last call, so when bit 0x40 is set its code is the one left in
            // gUshReturnCode, even if an earlier call failed.
            ushReturnCode = cv_enable_and_lock_radio(cvHandle, 0);
            gUshReturnCode = ushReturnCode;
            if (ushReturnCode != 0)
            {
                return_code = false;
            }
        }
        return return_code;
    }

    /// <summary>
    /// Passes present to the native call as a single byte, truncated the same way as in
    /// ush_enable_radio, and returns true only on code 0.
    /// </summary>
    internal static bool ush_set_radio_present(uint present)
    {
        uint ushReturnCode;
        bool return_code;
        uint cvHandle = gCvHandle;
        return_code = true;

        ushReturnCode = cv_set_radio_present(cvHandle, (byte)present);
        gUshReturnCode = ushReturnCode;
        if (ushReturnCode != 0)
        {
            return_code = false;
        }
        return return_code;
    }

    /// <summary>
    /// Takes no handle, and the native code is not stored, so ush_get_return_code cannot report why
    /// a false result occurred.
    /// </summary>
    internal static bool ush_enable_only_radio_mode_volatile(uint onlyRadioMode)
    {
        bool return_code;
        uint ushReturnCode;
        return_code = true;

        // Only the low 8 bits of onlyRadioMode reach the native call.
        ushReturnCode = CSS_SetCVOnlyRadioModeVolatile((byte)onlyRadioMode);
        if (ushReturnCode != 0)
        {
            return_code = false;
        }
        return return_code;
    }

    /// <summary>
    /// Maps the native code from cv_reboot_to_ush to a small int, and does not store the native
    /// code in gUshReturnCode.
    /// </summary>
    internal static int ush_reboot()
    {
        int return_code;
        uint ushReturnCode = cv_reboot_to_ush();
        // The two codes checked here get their own results: 0x73 returns 4 and 0x7c returns 7. Any
        // other non-zero code returns 3, so 0x74 gives 3, and 0 gives 0.
        if (ushReturnCode == 0x73)
        {
            return_code = 4;
        }
        else if (ushReturnCode == 0x7c)
        {
            return_code = 7;
        }
        else if (ushReturnCode != 0)
        {
            return_code = 3;
        }
        else
        {
            return_code = 0;
        }
        return return_code;
    }

    #endregion
}
