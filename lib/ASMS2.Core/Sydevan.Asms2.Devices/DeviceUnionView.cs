using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Sydevan.Asms2.Devices
{
    /// <summary>A device of either kind: an Enkey device (Id "ENK" and its device number) or a scanner (Id "SCN" and its id).</summary>
    public class DeviceUnionView
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public static IEnumerable<DeviceUnionView> Query()
        {
            Asms2DbContext context = Asms2DbContext.GetThreadContext();
            return context.Set<EnkeyDevice>().AsNoTracking().ToList().Select(x => new DeviceUnionView { Id = "ENK" + x.DeviceId, Name = x.Name })
                .Concat(context.Scanners.AsNoTracking().ToList().Select(x => new DeviceUnionView { Id = "SCN" + x.Id, Name = x.ScannerId }));
        }
    }
}
