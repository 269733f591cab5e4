/*
 * Checks the query PostIISLog sends by routing WebRequest through a loopback listener that acts as
 * the proxy, so the request line carries the full URL.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BRIVAZA.Tests
{
    public class IISLogTests : Sandbox
    {
        [Fact]
        public void PostIISLogSendsTheQuery()
        {
            Key("System Properties").SetValue("SerialNumber", "PCSN1");
            // The serial passed is this PC's, so WSD is expected from the Warranty key itself, not
            // from its PCSN1 subkey.
            Key("HP Support Framework\\Warranty").SetValue("WSD", "20130415");
            Key("HP Support Framework\\Warranty\\PCSN1").SetValue("WSD", "19990101");

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                // The expected query drops the product text after '#', encodes '+' as %2b, spaces
                // as '+', and '#' and '&' as escapes, and sends WED empty because none is stored.
                IISLog.PostIISLog("PCSN1", "ABC123#ABA", "en-US", "1+2", "Not found (#404) & retried", "5");

                Assert.True(listener.Server.Poll(10000000, SelectMode.SelectRead), "no request came");
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    string line = new StreamReader(client.GetStream()).ReadLine();
                    Assert.StartsWith("GET http://support-log.example/helpandsupport/npc/BRIVAZA/Log.aspx?Serial=PCSN1&Product=ABC123&Locale=en-US&", line);
                    Assert.Contains("&WSD=20130415&WED=&", line);
                    Assert.Contains("&MsgCodes=1%2b2&Time=5&Skip=0&errorDesc=Not+found+(%23404)+%26+retried&Date=", line);
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
            }
        }
    }
}
