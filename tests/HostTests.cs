using System;
using System.IO;
using Padronizando.Core;
using Xunit;

namespace Padronizando.Tests
{
    /// <summary>
    /// The plug-in as the stand-in host loads it, from a copy of the build output in a fresh folder.
    /// These tests share the registry key, so they run one after the other in this class.
    /// </summary>
    public class HostTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "padronizando-" + Guid.NewGuid().ToString("N"));

        public HostTests()
        {
            string build = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(_folder, "Support"));
            foreach (var file in new[] { "Padronizando.dll", "AcadStandIn.exe", "padronizando.cuix", "Support/layers.txt" })
                File.Copy(Path.Combine(build, file), Path.Combine(_folder, file));
        }

        public void Dispose()
        {
            RegistryConfig.DeleteAll();
            Directory.Delete(_folder, true);
        }

        private string RunHost(string commands) =>
            MonoProcess.Run(Path.Combine(_folder, "AcadStandIn.exe"), "Padronizando.dll", commands).Output;

        [Fact]
        public void LoadingThePluginQueuesItsMenuAndRecordsTheLoad()
        {
            string output = RunHost("");

            Assert.Contains("PADRONIZANDO V1.6.17 (.NET) carregado com sucesso!", output);
            Assert.Contains($"(command \"_.CUILOAD\" \"{Path.Combine(_folder, "padronizando.cuix")}\")", output);
            Assert.Equal(Path.Combine(_folder, "Support"), RegistryConfig.Read("PATH"));
            Assert.Contains("| v1.6.17 |", RegistryConfig.Read("LASTLOAD"));

            RegistryConfig.DeleteAll();
            File.Delete(Path.Combine(_folder, "padronizando.cuix"));
            output = RunHost("");

            Assert.Contains("carregado com sucesso!", output);
            Assert.DoesNotContain("CUILOAD", output);
            Assert.EndsWith("| SEM-CUIX", RegistryConfig.Read("LASTMENU"));
        }

        [Fact]
        public void ReadLayersCountsTheDistinctNamesOfLayersTxt()
        {
            File.WriteAllLines(Path.Combine(_folder, "Support", "layers.txt"),
                new[] { "TOP_AREA", "", "TP_TEXTO", "  ", "TOP_AREA", "TP_CARIMBO" });

            Assert.Contains("Layers carregados: 3", RunHost("READLAYERS\n"));
        }
    }
}
