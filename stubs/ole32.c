/*
 * Stand-in for Windows' COM runtime (ole32), for running the driver under Mono on Linux.
 * Mono's Activator.CreateInstance of a type from Type.GetTypeFromCLSID calls CoCreateInstance
 * here. It hands out one static object that answers QueryInterface only for IUnknown and whose
 * AddRef and Release do nothing; every other interface gives E_NOINTERFACE. There is no real COM
 * server behind it, so the licence provider's notifier is never had and the licence check refuses.
 * Build: gcc -shared -fPIC -o libole32.so ole32.c, and put its folder on LD_LIBRARY_PATH.
 */
#include <stdint.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK          ((HRESULT)0)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER     ((HRESULT)0x80004003)

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

typedef struct Unknown Unknown;
typedef struct {
    HRESULT (*QueryInterface)(Unknown *self, const GUID *riid, void **ppv);
    uint32_t (*AddRef)(Unknown *self);
    uint32_t (*Release)(Unknown *self);
} UnknownVtbl;
struct Unknown { const UnknownVtbl *vtbl; };

static HRESULT query_interface(Unknown *self, const GUID *riid, void **ppv)
{
    if (ppv == NULL)
        return E_POINTER;
    if (riid != NULL && memcmp(riid, &IID_IUnknown, sizeof(GUID)) == 0) {
        *ppv = self;
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}

static uint32_t add_ref(Unknown *self) { (void)self; return 1; }
static uint32_t release(Unknown *self) { (void)self; return 1; }

static const UnknownVtbl unknown_vtbl = { query_interface, add_ref, release };
static Unknown the_object = { &unknown_vtbl };

HRESULT CoCreateInstance(const GUID *rclsid, void *outer, uint32_t ctx, const GUID *riid, void **ppv)
{
    (void)rclsid; (void)outer; (void)ctx; (void)riid;
    if (ppv == NULL)
        return E_POINTER;
    *ppv = &the_object;
    return S_OK;
}
