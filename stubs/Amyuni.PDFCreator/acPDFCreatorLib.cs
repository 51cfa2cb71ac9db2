// Stand-in for Amyuni PDF Creator (a commercial PDF library no registry serves): its library set-up calls.
// The stand-in needs no set-up; the licence key the code holds is a placeholder and is not checked.
namespace Amyuni.PDFCreator
{
    public static class acPDFCreatorLib
    {
        public static void Initialize()
        {
        }

        public static void SetLicenseKey(string company, string licenseKey)
        {
        }

        public static void Terminate()
        {
        }
    }
}
