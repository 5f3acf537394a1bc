/*
 * Downloads one page over HTTPS from a single allowed host and writes its body to standard output
 * as UTF-8. Bad arguments, a rejected URL or any failure write to standard error and return 1, and
 * success returns 0. An HTTP error response with a body is also printed and returns 0, which
 * leaves the caller to judge the HTML.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

/// <summary>
/// Shim mínimo: baixa a página informada (somente https em padronizando.com.br)
/// e escreve o HTML na saída padrão.
/// </summary>
internal static class PadronizandoLic
{
    private static int Main(string[] args)
    {
        try
        {
            if (args.Length < 1 || string.IsNullOrEmpty(args[0]))
            {
                Console.Error.Write("uso: PadronizandoLic.exe <url>");
                return 1;
            }
            Uri uri = new Uri(args[0]);
            // The host must match exactly, ignoring case, so subdomains are rejected.
            if (uri.Scheme != "https" || !uri.Host.Equals("padronizando.com.br", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.Write("url não permitida");
                return 1;
            }
            // Flags are OR-ed into the process-wide setting, and a value the runtime rejects is
            // skipped while the rest stays intact.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }
            try { ServicePointManager.SecurityProtocol |= (SecurityProtocolType)0x00003000; } catch { } // Tls13 (.NET 4.8 runtime), ignorado se indisponível
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            request.Timeout = 20000;
            request.ReadWriteTimeout = 20000;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The body is always decoded as UTF-8, whatever charset the server declares.
                Console.OutputEncoding = Encoding.UTF8;
                Console.Out.Write(reader.ReadToEnd());
            }
            return 0;
        }
        catch (WebException webEx)
        {
            try
            {
                // Mesmo em resposta de erro HTTP (404/403 etc.), devolve o HTML para o caller decidir.
                WebResponse errResp = webEx.Response;
                // Timeouts and connection failures carry no response, so they are reported as
                // exceptions with exit code 1.
                if (errResp != null)
                {
                    using (StreamReader reader = new StreamReader(errResp.GetResponseStream(), Encoding.UTF8))
                    {
                        Console.OutputEncoding = Encoding.UTF8;
                        Console.Out.Write(reader.ReadToEnd());
                        return 0;
                    }
                }
            }
            catch { }
            Console.Error.Write(webEx.ToString());
            return 1;
        }
        catch (Exception ex)
        {
            Console.Error.Write(ex.ToString());
            return 1;
        }
    }
}
