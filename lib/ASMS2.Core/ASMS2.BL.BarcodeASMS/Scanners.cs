using System.Collections.Generic;
using System.Linq;
using Sydevan.Asms2;

namespace ASMS2.BL.BarcodeASMS
{
    public static class Scanners
    {
        public static List<Scanner> GetScanners()
        {
            return Asms2DbContext.GetThreadContext().Scanners.ToList();
        }

        /// <summary>
        /// The scanner with this id that is for the client's machine and users; failing that, the first
        /// with this id (a scanner of another workstation); null when no scanner has the id.
        /// </summary>
        public static Scanner GetScanner(string scannerId, string machine, string windowsUser, string appUser)
        {
            return Select(GetScanners(), scannerId, machine, windowsUser, appUser);
        }

        internal static Scanner Select(IEnumerable<Scanner> scanners, string scannerId, string machine, string windowsUser, string appUser)
        {
            List<Scanner> withId = scanners.Where(x => x.ScannerId == scannerId).ToList();
            return withId.FirstOrDefault(x => x.IsForClientUser(machine, windowsUser, appUser)) ?? withId.FirstOrDefault();
        }
    }
}
