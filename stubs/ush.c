/* Plain stand-in for the security chip's driver library (ush.dll), a device that is not rebuilt
   here. Only the exports that Module1 calls, keeping just the state that decides their answers: a
   session that is started or not, and the handles open in it. Every call prints one line to
   standard error, written as the call with its result. Built as ush.dll.so by stubs/stubs.targets. */
#include <stdio.h>

#define ERR_NO_SESSION 0x10
#define ERR_BAD_HANDLE 0x11
#define ERR_NO_ROOM 0x12
#define MAX_HANDLES 8

static int started;
static unsigned int open_handles[MAX_HANDLES];
static unsigned int next_handle = 1;

static unsigned int report(const char *call, unsigned int a, unsigned int b, unsigned int rc)
{
    fprintf(stderr, call, a, b);
    fprintf(stderr, " -> 0x%x\n", rc);
    return rc;
}

static unsigned int *find_handle(unsigned int handle)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (open_handles[i] == handle)
            return &open_handles[i];
    return NULL;
}

static unsigned int check_handle(unsigned int handle)
{
    return handle != 0 && find_handle(handle) ? 0 : ERR_BAD_HANDLE;
}

unsigned int ush_init(int bInit)
{
    unsigned int rc = 0;
    if (bInit)
    {
        rc = started ? 0x50 : 0;
    }
    else if (!started)
    {
        rc = ERR_NO_SESSION;
    }
    else
    {
        for (int i = 0; i < MAX_HANDLES; i++)
            open_handles[i] = 0;
    }
    started = bInit != 0;
    return report("ush_init(%u)", bInit, 0, rc);
}

unsigned int cv_open(unsigned int ush_id, void *pApp_id, void *pUser_id, void *pPassphrase,
                     unsigned int *pCvHandle)
{
    unsigned int *slot = find_handle(0);
    unsigned int rc = !started ? ERR_NO_SESSION : !slot ? ERR_NO_ROOM : 0;
    if (rc == 0)
        *pCvHandle = *slot = next_handle++;
    return report("cv_open(%u) handle %u", ush_id, rc == 0 ? *pCvHandle : 0, rc);
}

unsigned int cv_close(unsigned int cvHandle)
{
    unsigned int rc = check_handle(cvHandle);
    if (rc == 0)
        *find_handle(cvHandle) = 0;
    return report("cv_close(%u)", cvHandle, 0, rc);
}

unsigned int cv_enable_radio(unsigned int cvHandle, unsigned char radio)
{
    return report("cv_enable_radio(%u, %u)", cvHandle, radio, check_handle(cvHandle));
}

unsigned int cv_enable_smartcard(unsigned int cvHandle, unsigned char smartcard)
{
    return report("cv_enable_smartcard(%u, %u)", cvHandle, smartcard, check_handle(cvHandle));
}

unsigned int cv_enable_fingerprint(unsigned int cvHandle, unsigned char bFingerprint)
{
    return report("cv_enable_fingerprint(%u, %u)", cvHandle, bFingerprint, check_handle(cvHandle));
}

unsigned int cv_enable_and_lock_radio(unsigned int cvHandle, unsigned char lockRadio)
{
    return report("cv_enable_and_lock_radio(%u, %u)", cvHandle, lockRadio, check_handle(cvHandle));
}

unsigned int cv_set_radio_present(unsigned int cvHandle, unsigned char present)
{
    return report("cv_set_radio_present(%u, %u)", cvHandle, present, check_handle(cvHandle));
}

unsigned int CSS_SetCVOnlyRadioModeVolatile(unsigned char enable)
{
    return report("CSS_SetCVOnlyRadioModeVolatile(%u)", enable, 0, started ? 0 : ERR_NO_SESSION);
}

unsigned int cv_reboot_to_ush(void)
{
    return report("cv_reboot_to_ush()", 0, 0, started ? 0 : ERR_NO_SESSION);
}
