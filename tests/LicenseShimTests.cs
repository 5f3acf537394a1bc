/*
 * Runs the licence shim as its own process and checks that it rejects a missing or disallowed
 * address with exit code 1, one message on standard error and nothing on standard output.
 */
using System;
using System.IO;
using Xunit;

namespace Padronizando.Tests
{
    /// <summary>Only addresses the shim refuses before any connection: no test reaches the licence server.</summary>
    public class LicenseShimTests
    {
        /// <summary>
        /// The shim must sit beside the test assembly, because its path is built from the running
        /// domain's base directory.
        /// </summary>
        private static readonly string Shim = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PadronizandoLic.exe");

        /// <summary>
        /// A pair of quotes passes one empty argument, which must be treated like no argument at
        /// all.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("\"\"")]
        public void WithoutAnAddressItPrintsTheUsage(string arguments)
        {
            var (exitCode, output, error) = MonoProcess.Run(Shim, arguments);

            Assert.Equal(1, exitCode);
            Assert.Equal("uso: PadronizandoLic.exe <url>", error);
            Assert.Equal("", output);
        }

        /// <summary>
        /// Each address fails differently: plain http, a host that only begins with the allowed
        /// name, or that name only in the query.
        /// </summary>
        [Theory]
        [InlineData("http://padronizando.com.br/api/licenca/verificar")]
        [InlineData("https://padronizando.com.br.example.org/")]
        [InlineData("https://example.org/?padronizando.com.br")]
        public void AnAddressOutsideHttpsPadronizandoIsRefused(string url)
        {
            var (exitCode, output, error) = MonoProcess.Run(Shim, $"\"{url}\"");

            Assert.Equal(1, exitCode);
            Assert.Equal("url não permitida", error);
            Assert.Equal("", output);
        }
    }
}
