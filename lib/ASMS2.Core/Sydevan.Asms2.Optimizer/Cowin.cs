using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sydevan.Asms2.Production;
using Sydevan.Asms2.Settings;
using Sydevan.Data.Business;

namespace Sydevan.Asms2.Optimizer
{
    /// <summary>
    /// Cowin, the external optimiser, and its settings, kept as application-wide settings rows. Cowin listens
    /// on CowinPort of this machine; it is started from CowinPath with CowinArgs when nothing listens there.
    /// </summary>
    public static class Cowin
    {
        /// <summary>Stands for the production order's id in CowinOptimizePOScript.</summary>
        internal const string ProductionOrderToken = "{IdPO}";

        private const int StartSeconds = 30;

        public static string CowinPath
        {
            get => ConfigurationSetting.Read(null, nameof(CowinPath));
            set => ConfigurationSetting.Write(null, nameof(CowinPath), value);
        }

        public static int CowinPort
        {
            get => ConfigurationSetting.ReadInt(null, nameof(CowinPort)) ?? 0;
            set => ConfigurationSetting.Write(null, nameof(CowinPort), value);
        }

        public static string CowinArgs
        {
            get => ConfigurationSetting.Read(null, nameof(CowinArgs));
            set => ConfigurationSetting.Write(null, nameof(CowinArgs), value);
        }

        public static string CowinOptimizePOScript
        {
            get => ConfigurationSetting.Read(null, nameof(CowinOptimizePOScript));
            set => ConfigurationSetting.Write(null, nameof(CowinOptimizePOScript), value);
        }

        /// <summary>Has Cowin run the optimisation script for the order; once it answers OK the order is COWIN_OPTIMIZED.</summary>
        public static void OptimizeProductionOrder(int productionOrderId)
        {
            RunScript(productionOrderId, CowinPath, CowinPort, CowinArgs, CowinOptimizePOScript);
            using (Asms2DbContext context = Asms2DbContext.CreateContext())
            {
                context.Set<ProductionOrder>().Single(x => x.Id == productionOrderId).StatusId = (int)ProductionOrder.Status.COWIN_OPTIMIZED;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Sends Cowin the script with the order's id in place of {IdPO}, ends the sending and reads Cowin's
        /// answer to the end: "OK", else the error it reports.
        /// </summary>
        internal static void RunScript(int productionOrderId, string path, int port, string args, string script)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                throw new BusinessException("No Cowin optimisation script is set");
            }
            using (TcpClient client = Connect(path, port, args))
            {
                NetworkStream stream = client.GetStream();
                byte[] message = Encoding.UTF8.GetBytes(script.Replace(ProductionOrderToken, productionOrderId.ToString(CultureInfo.InvariantCulture)));
                stream.Write(message, 0, message.Length);
                client.Client.Shutdown(SocketShutdown.Send);
                string answer = new StreamReader(stream, Encoding.UTF8).ReadToEnd().Trim();
                if (answer != "OK")
                {
                    throw new BusinessException("Cowin: " + (answer.Length == 0 ? "no answer" : answer));
                }
            }
        }

        private static TcpClient Connect(string path, int port, string args)
        {
            try
            {
                return new TcpClient(IPAddress.Loopback.ToString(), port);
            }
            catch (SocketException) when (!string.IsNullOrWhiteSpace(path))
            {
                Process.Start(new ProcessStartInfo(path, args ?? string.Empty) { WorkingDirectory = Path.GetDirectoryName(path) });
            }
            for (int second = 1; ; second++)
            {
                Thread.Sleep(1000);
                try
                {
                    return new TcpClient(IPAddress.Loopback.ToString(), port);
                }
                catch (SocketException) when (second < StartSeconds)
                {
                }
            }
        }
    }
}
