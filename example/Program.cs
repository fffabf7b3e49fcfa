// The caller's part: what the rest of the program does with Module1, one wrapper after another,
// printing each result. The stand-in of stubs/ush.c prints what reached the device to standard error.
using System;

void Show(string call, object result, bool ok) =>
    Console.WriteLine(ok ? $"{call} = {result}" : $"{call} = {result}, ush_get_return_code() = 0x{Module1.ush_get_return_code():x}");
void Check(string call, bool result) => Show(call, result, result);

Check("ush_initialize()", Module1.ush_initialize());
Check("ush_check_cv_handle()", Module1.ush_check_cv_handle());
Module1.gCvHandle = Module1.ush_open_handle();
Show("gCvHandle = ush_open_handle()", Module1.gCvHandle, Module1.gCvHandle != 0);
Check("ush_enable_devices(0x47)", Module1.ush_enable_devices(0x47));
Check("ush_set_radio_present(1)", Module1.ush_set_radio_present(1));
Check("ush_enable_only_radio_mode_volatile(1)", Module1.ush_enable_only_radio_mode_volatile(1));
Check("ush_enable_radio(0)", Module1.ush_enable_radio(0));
Check("ush_disable_devices(0x47)", Module1.ush_disable_devices(0x47));
long time;
unsafe
{
    Show("ush_time64(&time)", Module1.ush_time64(&time), true);
}
Show("ush_difftime64(time + 90, time)", Module1.ush_difftime64(time + 90, time), true);
uint closeCode = Module1.ush_close(0);
Show("ush_close(0)", $"0x{closeCode:x}", closeCode == 0);
Check("ush_uninitialize()", Module1.ush_uninitialize());
