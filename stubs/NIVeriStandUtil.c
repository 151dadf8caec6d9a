/*
 * Stand-in for the native licence library NIVeriStandUtil, which can't be had here. It stands in
 * for a licence server, so it always refuses: Checkout grants no licence and the licensing wizard
 * fails, both with a reply value of 0. It looks at no licence name.
 */
static int library;

void *LoadLicenseLibrary(void)
{
    return &library;
}

void UnloadLicenseLibrary(void *libraryHandle)
{
}

int Initialize(int *status)
{
    *status = 0;
    return 0;
}

void Finalize(int status)
{
}

int Checkout(const char *name, short major, short minor, int vp, int *vpSent)
{
    *vpSent = 0;
    return 0;
}

void Checkin(const char *name, short major, short minor)
{
}

/* 0 is LicenseStatus.Failure. */
int StartLicensingWizard(const char *password, short major, short minor, const char *productName, int *vpSent, int vp)
{
    *vpSent = 0;
    return 0;
}
