/*
 * Exports a memorial document from three segments and one letter, then opens the resulting
 * package's main part and searches the raw XML. It checks the area text, the order of the
 * vertices, the closing sentence, the escaping of special characters and one row of the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using Padronizando.Helpers;
using Xunit;
using Segmento = Padronizando.Helpers.WordExporter.SegmentoMemorial;

namespace Padronizando.Tests
{
    public class WordExporterTests
    {
        private static Segmento Segment(string from, string to, string n, string e) => new Segmento
        {
            VertDe = from, VertPara = to, CoordN = n, CoordE = e,
            Azimute = "90°00'00\"", Distancia = "100,00", Confrontante = "Estrada"
        };

        [Fact]
        public void ExportMemorialWritesADocxWithTheRingAndTheLetter()
        {
            // The segments form a closed ring V1 → V2 → V3 → V1, so the text should name V1 again
            // after V3.
            var segments = new List<Segmento>
            {
                Segment("V1", "V2", "7394588,32", "333287,92"),
                Segment("V2", "V3", "7394588,32", "333387,92"),
                Segment("V3", "V1", "7394688,32", "333387,92")
            };
            var letter = new WordExporter.CartaConfrontante { Nome = "João & Filhos" };
            // The letter covers only the V2 → V3 segment, and its row is what the table match
            // looks for.
            letter.Trechos.Add(new List<Segmento> { segments[1] });
            // A unique temporary name keeps parallel runs apart, and the finally block deletes the
            // file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");

            try
            {
                WordExporter.ExportMemorial(path, "Sítio Boa Vista", "5.000,00", "341,42", segments, "V1",
                    new List<WordExporter.CartaConfrontante> { letter });

                string xml;
                using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(package.GetPart(new Uri("/word/document.xml", UriKind.Relative)).GetStream()))
                    xml = reader.ReadToEnd();

                Assert.Contains(">5.000,00m²<", xml);
                int v1 = xml.IndexOf(">V1<"), v2 = xml.IndexOf(">V2<"), v3 = xml.IndexOf(">V3<");
                // The search starts at V3, so it finds only the closing V1; if there is none it
                // returns -1 and the ordering check fails.
                int closing = xml.IndexOf(">V1<", v3);
                Assert.True(v1 < v2 && v2 < v3 && v3 < closing, "vertices out of order or ring not closed");
                Assert.Contains(">, encerrando este perímetro com 341,42m.<", xml.Substring(closing));
                // The ampersand in the name must appear as the XML entity, which shows that the
                // text is escaped.
                Assert.Contains(">João &amp; Filhos<", xml);
                // The match starts at the first table, so the vertex labels in the text above
                // cannot satisfy it; the quote characters in the azimuth appear as entities.
                Assert.Matches(">V2<.*>V3<.*>90°00&apos;00&quot;<.*>100,00m<.*>7394588,32<.*>333387,92<", xml.Substring(xml.IndexOf("<w:tbl>")));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
