/*
 * Tests Module1's wrappers against the stub of stubs/ush.c, checking each wrapper's result and the
 * code that ush_get_return_code reports. Most device tests first call OpenSharedHandle, because
 * those wrappers act on the shared handle in gCvHandle. Other tests call the wrappers without a
 * session or a shared handle and expect them to fail with a nonzero code.
 */
using System;
using Xunit;

// Module1 and the stand-in of stubs/ush.c hold process-wide state, so the tests stay in this one
// class, which xunit runs one test at a time, each starting with no session and no shared handle.
public unsafe class Module1Tests
{
    public Module1Tests()
    {
        // Its result is ignored because a test may have left no session open; gUshReturnCode is
        // cleared too, so a code set by one test cannot satisfy another test's assertion.
        Module1.ush_uninitialize();
        Module1.gCvHandle = 0;
        Module1.gUshReturnCode = 0;
    }

    private static void OpenSharedHandle()
    {
        // The wrappers below need both an open session and a nonzero gCvHandle, since 0 means no
        // shared handle is set.
        Assert.True(Module1.ush_initialize());
        Module1.gCvHandle = Module1.ush_open_handle();
        Assert.NotEqual(0u, Module1.gCvHandle);
    }

    [Fact]
    public void SessionStartsAndEnds()
    {
        Assert.True(Module1.ush_initialize());
        Assert.Equal(0u, Module1.ush_get_return_code());
        Assert.True(Module1.ush_uninitialize());
        // A second ush_uninitialize has no session to end, so it returns false and leaves a
        // nonzero code.
        Assert.False(Module1.ush_uninitialize());
        Assert.NotEqual(0u, Module1.ush_get_return_code());
    }

    [Fact]
    public void HandleCheckNeedsASessionAndLeavesSharedHandle()
    {
        Assert.False(Module1.ush_check_cv_handle());
        Assert.True(Module1.ush_initialize());
        Assert.True(Module1.ush_check_cv_handle());
        // The check succeeds without storing any handle in gCvHandle.
        Assert.Equal(0u, Module1.gCvHandle);
    }

    [Fact]
    public void CloseClosesGivenHandleOrSharedOne()
    {
        OpenSharedHandle();
        uint cvHandle = Module1.ush_open_handle();
        Assert.Equal(0u, Module1.ush_close(cvHandle));
        // Closing the same handle a second time fails.
        Assert.NotEqual(0u, Module1.ush_close(cvHandle));
        Assert.True(Module1.ush_enable_radio(1));
        // Passing 0 closes the shared handle, so the next ush_enable_radio fails.
        Assert.Equal(0u, Module1.ush_close(0));
        Assert.False(Module1.ush_enable_radio(1));
    }

    [Fact]
    public void EnableRadio()
    {
        OpenSharedHandle();
        Assert.True(Module1.ush_enable_radio(1));
    }

    [Fact]
    public void EnableDevicesByMask()
    {
        OpenSharedHandle();
        Assert.True(Module1.ush_enable_devices(0x47));
    }

    [Fact]
    public void DisableDevicesByMask()
    {
        OpenSharedHandle();
        Assert.True(Module1.ush_disable_devices(0x47));
    }

    [Fact]
    public void SetRadioPresent()
    {
        OpenSharedHandle();
        Assert.True(Module1.ush_set_radio_present(1));
    }

    [Fact]
    public void RadioOnlyModeNeedsASessionAndKeepsReturnCode()
    {
        Assert.False(Module1.ush_enable_only_radio_mode_volatile(1));
        Assert.True(Module1.ush_initialize());
        Assert.True(Module1.ush_initialize());
        Assert.True(Module1.ush_enable_only_radio_mode_volatile(1));
        Assert.Equal(0x50u, Module1.ush_get_return_code());
    }

    [Fact]
    public void RebootGives0InSessionAnd3Without()
    {
        // ush_reboot returns a number rather than a bool: 3 without a session and 0 with one.
        Assert.Equal(3, Module1.ush_reboot());
        Assert.True(Module1.ush_initialize());
        Assert.Equal(0, Module1.ush_reboot());
    }

    [Fact]
    public void ClockAndDifference()
    {
        long time;
        long now = Module1.ush_time64(&time);
        Assert.Equal(now, time);
        Assert.InRange(now - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -5, 5);
        // ush_difftime64 returns its first argument minus its second: now - (now + 90) = -90.
        Assert.Equal(-90.0, Module1.ush_difftime64(now, now + 90));
    }

    [Fact]
    public void CallsOnUnsetSharedHandleFailAndKeepCode()
    {
        Assert.True(Module1.ush_initialize());
        Assert.False(Module1.ush_enable_radio(1));
        Assert.NotEqual(0u, Module1.ush_get_return_code());
        // The code is cleared before each call, so each assertion sees only the code that this
        // call set.
        Module1.gUshReturnCode = 0;
        Assert.False(Module1.ush_enable_devices(0x47));
        Assert.NotEqual(0u, Module1.ush_get_return_code());
        Module1.gUshReturnCode = 0;
        Assert.False(Module1.ush_disable_devices(0x47));
        Assert.NotEqual(0u, Module1.ush_get_return_code());
        Module1.gUshReturnCode = 0;
        Assert.False(Module1.ush_set_radio_present(1));
        Assert.NotEqual(0u, Module1.ush_get_return_code());
    }

    [Fact]
    public void MaskWithoutDeviceBitsMakesNoCall()
    {
        Assert.True(Module1.ush_initialize());
        Assert.True(Module1.ush_initialize());
        Assert.True(Module1.ush_enable_devices(0));
        // ~0x47u sets every bit except 0x40, 0x04, 0x02 and 0x01. The test expects 0x50 still to
        // be the code after both calls.
        Assert.True(Module1.ush_disable_devices(~0x47u));
        Assert.Equal(0x50u, Module1.ush_get_return_code());
    }
}
