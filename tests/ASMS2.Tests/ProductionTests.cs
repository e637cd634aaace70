/*
 * Covers rules on the production side: the quantity limits when components are assigned to orders,
 * naming a new order by its set's NameFormula, and the TCP exchange run by Cowin.RunScript. The
 * script test opens a loopback listener on a free port. For each expected answer it serves one
 * connection in a background task while RunScript connects, sends the script and reads the reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Sydevan.Asms2;
using Sydevan.Asms2.Optimizer;
using Sydevan.Asms2.Production;
using Sydevan.Data.Business;
using Sydevan.Data.Cache;
using Xunit;

namespace ASMS2.Tests
{
    public class ProductionTests
    {
        [Fact]
        public void AssigningTakesNoMoreThanIsUnassignedAndUnassigningNoMoreThanIsAssigned()
        {
            // With 2 assigned and 3 unassigned for component 7: assigning null takes all 3 (5 in
            // total), unassigning 1 leaves 1, and unassigning null leaves 0. Assigning 4 or
            // unassigning 3 throws.
            Assert.Equal(5, ComponentXProductionOrder.NewQuantity(7, 2, 3, null, false));
            Assert.Equal(1, ComponentXProductionOrder.NewQuantity(7, 2, 3, 1, true));
            Assert.Equal(0, ComponentXProductionOrder.NewQuantity(7, 2, 3, null, true));
            Assert.Contains("Only 3 of component 7", Assert.Throws<BusinessException>(() => ComponentXProductionOrder.NewQuantity(7, 2, 3, 4, false)).Message);
            Assert.Contains("Only 2 of component 7", Assert.Throws<BusinessException>(() => ComponentXProductionOrder.NewQuantity(7, 2, 3, 3, true)).Message);
        }

        [Fact]
        public void ANewProductionOrderIsNamedByTheNameFormulaOfItsSet()
        {
            var set = new PropertySetTable { Id = 4, Type = PropertySetType.ProductionOrder, NameFormula = "'PO-' + StatusId" };
            CacheFactory.Put(new[] { set });
            var order = new ProductionOrder { StatusId = 101 };

            // Notify on Name evaluates 'PO-' + StatusId against the order, giving "PO-101".
            order.Notify(nameof(ProductionOrder.Name));
            Assert.Equal("PO-101", order.Name);

            // set is the object that was put into the cache, so clearing its formula here means
            // Notify keeps the name that was set by hand.
            set.NameFormula = null;
            order.Name = "Kept";
            order.Notify(nameof(ProductionOrder.Name));
            Assert.Equal("Kept", order.Name);
        }

        [Fact]
        public async Task CowinGetsTheOrdersScriptAndItsAnswerDecides()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                foreach (string answer in new[] { "OK", "No sheets for PO 42" })
                {
                    // The server task starts before RunScript so the connection can be accepted.
                    Task<string> received = Task.Run(() => Serve(listener, answer));
                    Exception error = Record.Exception(() => Cowin.RunScript(42, null, port, null, "OPTIMIZE PO {IdPO}\nEXIT"));

                    // {IdPO} is replaced with 42. "OK" produces no error, and any other answer
                    // becomes a BusinessException prefixed with "Cowin: ".
                    Assert.Equal("OPTIMIZE PO 42\nEXIT", await received);
                    Assert.Equal(answer == "OK" ? null : "Cowin: " + answer, (error as BusinessException)?.Message);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Plays Cowin once: reads the script to its end, then answers.</summary>
        private static string Serve(TcpListener listener, string answer)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                // ReadToEnd returns only after the client stops sending, so RunScript has to close
                // its writing side before it waits for the answer; leaveOpen keeps the stream
                // usable for the reply.
                string script = new StreamReader(stream, Encoding.UTF8, false, 1024, true).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                stream.Write(bytes, 0, bytes.Length);
                return script;
            }
        }
    }
}
