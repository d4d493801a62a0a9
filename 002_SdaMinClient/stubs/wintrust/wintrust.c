/*
 * Stand-in for wintrust.dll, the host of Windows' Authenticode signature check, which does not
 * exist here. Mono loads it for MsiVerifier's WinVerifyTrust as libwintrust.so. With no trust
 * provider behind it, it trusts no file: every subject is answered TRUST_E_SUBJECT_NOT_TRUSTED.
 */
#include <stdint.h>

#define TRUST_E_SUBJECT_NOT_TRUSTED 0x800B0004u

uint32_t WinVerifyTrust(void *hwnd, void *pgActionID, void *pWVTData)
{
    (void)hwnd;
    (void)pgActionID;
    (void)pWVTData;
    return TRUST_E_SUBJECT_NOT_TRUSTED;
}
