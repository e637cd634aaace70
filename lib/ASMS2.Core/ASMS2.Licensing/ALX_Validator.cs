// The module gate of the licence. No licence is ever loaded (see ProductLicenseActivation): no module
// is granted and every module count is 0.
namespace ASMS2.Licensing
{
    public static class ALX_Validator
    {
        public static bool HasModule(string moduleId)
        {
            return NofModule(moduleId) > 0;
        }

        public static int NofModule(string moduleId)
        {
            return 0;
        }
    }
}
