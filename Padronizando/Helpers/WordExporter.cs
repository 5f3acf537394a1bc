/*
 * Writes a descriptive memorial as a .docx package holding one main document part, built as one
 * XML string. BuildDocumentXml lays out the title, area, perimeter, a vertex-by-vertex narrative
 * and a datum note, then appends one declaration letter per neighbour through BuildCartas. The
 * Make* helpers emit WordprocessingML paragraphs, runs and tables, and every piece of caller text
 * passes through EscapeXml.
 */
using System.Collections.Generic;
using System.IO.Packaging;
using System.Text;

namespace Padronizando.Helpers {
    public static class WordExporter {
        private const string ContentTypeDoc =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";
        private const string RelType =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private const string WordNamespace =
            "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public static void ExportMemorial(
            string filePath,
            string nomeArea,
            string area,
            string perimetro,
            List<SegmentoMemorial> segmentos,
            string firstVertName,
            List<CartaConfrontante> cartas = null) {

            // FileMode.Create replaces any existing file at the path. Disposing the package at the
            // end of this block is what saves the part and relationship to disk.
            using (var pkg = Package.Open(filePath, System.IO.FileMode.Create)) {
                var docUri = new System.Uri("/word/document.xml", System.UriKind.Relative);
                var part = pkg.CreatePart(docUri, ContentTypeDoc, CompressionOption.Normal);
                // Word finds the main document through this package-level relationship type rather
                // than through the part name alone.
                pkg.CreateRelationship(docUri, TargetMode.Internal, RelType);

                string content = BuildDocumentXml(nomeArea, area, perimetro, segmentos, firstVertName, cartas);
                // The writer is disposed inside the package block, so the XML is flushed into the
                // part before the package is saved. Encoding.UTF8 makes StreamWriter write a
                // byte-order mark first, which XML readers accept alongside the UTF-8 declaration.
                using (var stream = part.GetStream(System.IO.FileMode.Create))
                using (var writer = new System.IO.StreamWriter(stream, Encoding.UTF8)) {
                    writer.Write(content);
                }
            }
        }

        /// <summary>
        /// Every argument is inserted as given, so numbers must arrive already formatted. segmentos
        /// must be non-null, and cartas may be null or empty to omit the letters.
        /// </summary>
        private static string BuildDocumentXml(
            string nomeArea,
            string area,
            string perimetro,
            List<SegmentoMemorial> segmentos,
            string firstVertName,
            List<CartaConfrontante> cartas) {

            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sb.Append($"<w:document xmlns:w=\"{WordNamespace}\">");
            sb.Append("<w:body>");

            sb.Append(MakeParagraph("MEMORIAL DESCRITIVO", bold: true, centered: true));
            // The area name line is skipped when null or empty, leaving only the fixed title.
            if (!string.IsNullOrEmpty(nomeArea))
                sb.Append(MakeParagraph(nomeArea, bold: true, centered: true));
            // An empty paragraph has no run, so it acts as a blank spacer line.
            sb.Append(MakeParagraph("", bold: false, centered: false));

            // Units are appended to the caller's strings; a null area still yields "m²" because
            // null concatenates as empty.
            sb.Append(MakeMixedParagraph(new RunInfo[] {
                new RunInfo { Text = "ÁREA: ", Bold = true },
                new RunInfo { Text = area + "m²", Bold = false }
            }));
            sb.Append(MakeMixedParagraph(new RunInfo[] {
                new RunInfo { Text = "PERÍMETRO: ", Bold = true },
                new RunInfo { Text = perimetro + "m", Bold = false }
            }));
            sb.Append(MakeParagraph("", bold: false, centered: false));

            // The narrative and datum note appear only when there is at least one segment.
            if (segmentos.Count > 0) {
                var runs = new List<RunInfo>();
                // The vertices reached are named by the next segment's VertDe, not by VertPara,
                // and the last leg closes on firstVertName. For A→B, B→C, C→A the text reads
                // "...no vértice A ... até o vértice B definido ... até o vértice C definido ...
                // até o vértice A, encerrando...". The coordinates in each sentence belong to that
                // sentence's starting vertex.
                runs.Add(new RunInfo { Text = "Inicia-se a descrição deste perímetro no vértice ", Bold = false });
                runs.Add(new RunInfo { Text = segmentos[0].VertDe, Bold = true });
                runs.Add(new RunInfo { Text = $", definido pelas coordenadas N: {segmentos[0].CoordN}m e E: {segmentos[0].CoordE}m, confrontando nesse trecho com ", Bold = false });
                runs.Add(new RunInfo { Text = $"\"{segmentos[0].Confrontante}\"", Bold = true });
                runs.Add(new RunInfo { Text = $", segue com azimute {segmentos[0].Azimute} e distância {segmentos[0].Distancia}m até o vértice ", Bold = false });

                // From the second segment on, each vertex name is bold and continues the previous
                // sentence's "até o vértice ".
                for (int i = 1; i < segmentos.Count; i++) {
                    var s = segmentos[i];
                    runs.Add(new RunInfo { Text = s.VertDe, Bold = true });
                    runs.Add(new RunInfo { Text = $" definido pelas coordenadas N: {s.CoordN}m e E: {s.CoordE}m. Confrontando com ", Bold = false });
                    runs.Add(new RunInfo { Text = $"\"{s.Confrontante}\"", Bold = true });
                    runs.Add(new RunInfo { Text = $", segue com azimute {s.Azimute} e distância {s.Distancia}m até o vértice ", Bold = false });
                }

                runs.Add(new RunInfo { Text = firstVertName, Bold = true });
                runs.Add(new RunInfo { Text = $", encerrando este perímetro com {perimetro}m.", Bold = false });

                // The whole narrative is one justified paragraph made of alternating plain and
                // bold runs.
                sb.Append(MakeMixedParagraph(runs.ToArray()));
                sb.Append(MakeParagraph("", bold: false, centered: false));

                sb.Append(MakeParagraph(
                    "Todas as coordenadas aqui descritas estão georreferenciadas ao Sistema Geodésico Brasileiro e encontram-se representadas no Sistema UTM, tendo como datum o SIRGAS-2000. Todos os azimutes e distâncias, área e perímetro foram calculados no plano de projeção UTM.",
                    bold: false, centered: false));
            }

            if (cartas != null && cartas.Count > 0)
                sb.Append(BuildCartas(cartas, nomeArea));

            sb.Append("</w:body>");
            sb.Append("</w:document>");
            return sb.ToString();
        }

        /// <summary>
        /// Each neighbour gets its own letter on a new page after the memorial. nomeArea fills both
        /// the property name and the owner name, and when it is empty the «____» and «PROPRIETÁRIO»
        /// placeholders are used instead.
        /// </summary>
        private static string BuildCartas(List<CartaConfrontante> cartas, string nomeArea) {
            var nomeImovel = string.IsNullOrEmpty(nomeArea) ? "«____»" : nomeArea;
            var nomeProprietario = string.IsNullOrEmpty(nomeArea) ? "«PROPRIETÁRIO»" : nomeArea;
            var sb = new StringBuilder();
            foreach (var carta in cartas) {
                // The break starts each letter, including the first, so the memorial never shares
                // a page with a letter.
                sb.Append(MakePageBreak());

                sb.Append(MakeParagraph("DECLARAÇÃO DE ANUÊNCIA DE CONFRONTANTE", bold: true, centered: true));
                sb.Append(MakeParagraph("", false, false));

                sb.Append(MakeMixedParagraph(new RunInfo[] {
                    new RunInfo { Text = "Eu, ", Bold = false },
                    new RunInfo { Text = nomeProprietario, Bold = true },
                    new RunInfo { Text = ", inscrito(a) no CPF/CNPJ «____», legítimo(a) proprietário(a) do imóvel denominado ", Bold = false },
                    new RunInfo { Text = nomeImovel, Bold = true },
                    new RunInfo { Text = ", objeto da matrícula «____», CNS «____», cadastrado(a) junto ao INCRA sob o código nº «____», localizado no município de «____».", Bold = false },
                }));

                sb.Append(MakeMixedParagraph(new RunInfo[] {
                    new RunInfo { Text = "Eu, ", Bold = false },
                    new RunInfo { Text = carta.Nome, Bold = true },
                    new RunInfo { Text = ", inscrito(a) no CPF/CNPJ «____», legítimo(a) proprietário(a) do imóvel objeto da matrícula «____», CNS «____», cadastrado(a) junto ao INCRA sob o código nº «____», localizado no município de «____».", Bold = false }
                }));
                sb.Append(MakeParagraph("DECLARAMOS não existir nenhuma disputa ou discordância sobre os limites comuns existentes entre os citados imóveis.", false, false));

                int numeroTrecho = 1;
                // Each inner list becomes one numbered table, and numbering restarts at 1 for
                // every letter. An empty Trechos list prints the letter with no tables; a null one
                // throws.
                foreach (var trecho in carta.Trechos) {
                    sb.Append(MakeParagraph($"Trecho {numeroTrecho}:", true, false));
                    sb.Append(MakeParagraph("O trecho confrontante possui os seguintes elementos técnicos:", false, false));
                    var headers = new string[] { "Vértice", "Para", "Azimute", "Distância", "Coord. Norte (m)", "Coord. Leste (m)" };
                    var rows = new List<string[]>();
                    // Unlike the narrative, the table uses VertPara for the destination vertex.
                    // Only the distance gets a unit suffix.
                    foreach (var seg in trecho)
                        rows.Add(new string[] {
                        seg.VertDe,
                        seg.VertPara,
                        seg.Azimute,
                        seg.Distancia + "m",
                        seg.CoordN,
                        seg.CoordE
                    });
                    sb.Append(MakeTable(headers, rows));
                    sb.Append(MakeParagraph("", false, false));
                    numeroTrecho++;
                }

                sb.Append(MakeParagraph("Declara ainda o confrontante que está ciente de que, nos termos do §10 do artigo 213 da Lei de Registros Públicos, sua anuência supre a participação do cônjuge e de eventuais outros condôminos titulares do imóvel limítrofe.", false, false));
                sb.Append(MakeParagraph($"Declaramos ainda que o(a) Engenheiro(a) Agrimensor(a) «RESPONSÁVEL TÉCNICO», CREA «____», credenciado(a) pelo INCRA sob o código «____», com emissão da Anotação de Responsabilidade Técnica – ART nº «____», nos indicou as demarcações dos limites entre nossas propriedades, tanto em campo como na sua representação gráfica.", false, false));
                sb.Append(MakeParagraph("Concordamos com essa demarcação, representada em planta e narrada no memorial descritivo, ambos em anexo, e reconhecemos essa descrição como o limite legal entre os citados imóveis.", false, false));

                sb.Append(MakeParagraph("", false, false));
                sb.Append(MakeParagraph("«CIDADE», ______ de ____________________ de __________.", false, false));
                sb.Append(MakeParagraph("", false, false));
                sb.Append(MakeParagraph("", false, false));
                // Centered signature blocks follow for the owner, the neighbour and the technical
                // lead, each a line, a name and a role.
                sb.Append(MakeParagraph("_______________________________________", false, true));
                sb.Append(MakeParagraph(nomeProprietario, false, true));
                sb.Append(MakeParagraph("Proprietário", false, true));
                sb.Append(MakeParagraph("", false, false));
                sb.Append(MakeParagraph("_______________________________________", false, true));
                sb.Append(MakeParagraph(carta.Nome, false, true));
                sb.Append(MakeParagraph("Confrontante", false, true));
                sb.Append(MakeParagraph("", false, false));

                sb.Append(MakeParagraph("_______________________________________", false, true));
                sb.Append(MakeParagraph("«RESPONSÁVEL TÉCNICO» – CREA «____»", false, true));
                sb.Append(MakeParagraph("Responsável Técnico", false, true));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The page break sits in a run of its own paragraph, so the following content begins on
        /// the next page.
        /// </summary>
        private static string MakePageBreak() =>
            "<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>";

        /// <summary>
        /// Width type auto with zero width lets Word size the table from its contents. Border sizes
        /// are in eighths of a point in WordprocessingML, so 4 draws half-point single lines on the
        /// outside and between all cells.
        /// </summary>
        private static string MakeTable(string[] headers, List<string[]> rows) {
            var sb = new StringBuilder();
            sb.Append("<w:tbl>");
            sb.Append("<w:tblPr>");
            sb.Append("<w:tblW w:w=\"0\" w:type=\"auto\"/>");
            sb.Append("<w:jc w:val=\"center\"/>");
            sb.Append("<w:tblBorders>");
            sb.Append("<w:top w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            sb.Append("<w:left w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            sb.Append("<w:bottom w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            sb.Append("<w:right w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            sb.Append("<w:insideH w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            sb.Append("<w:insideV w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"000000\"/>");
            sb.Append("</w:tblBorders>");
            sb.Append("</w:tblPr>");

            // The header row comes first and is the only bold row; the data rows follow in list
            // order.
            sb.Append(MakeTableRow(headers, header: true));
            foreach (var row in rows)
                sb.Append(MakeTableRow(row, header: false));

            sb.Append("</w:tbl>");
            return sb.ToString();
        }

        /// <summary>
        /// Emits one cell per array element, so row width follows the array; the callers pass six
        /// headers and six values per row.
        /// </summary>
        private static string MakeTableRow(string[] cells, bool header) {
            var sb = new StringBuilder();
            sb.Append("<w:tr>");
            foreach (var cell in cells) {
                sb.Append("<w:tc>");
                // Each cell holds a paragraph, since a table cell must contain one. Cell text is
                // centered both ways at single spacing (240).
                sb.Append("<w:tcPr><w:tcW w:w=\"0\" w:type=\"auto\"/><w:vAlign w:val=\"center\"/></w:tcPr>");
                sb.Append("<w:p><w:pPr><w:jc w:val=\"center\"/><w:spacing w:line=\"240\" w:lineRule=\"auto\"/></w:pPr>");
                // Sizes are in half-points, so 18 gives 9 pt Arial in tables against 12 pt in body
                // text.
                sb.Append("<w:r><w:rPr><w:rFonts w:ascii=\"Arial\" w:hAnsi=\"Arial\" w:cs=\"Arial\"/><w:sz w:val=\"18\"/><w:szCs w:val=\"18\"/>");
                if (header) sb.Append("<w:b/>");
                sb.Append("</w:rPr>");
                // A null cell is written as empty text instead of failing.
                sb.Append($"<w:t xml:space=\"preserve\">{EscapeXml(cell ?? string.Empty)}</w:t>");
                sb.Append("</w:r></w:p>");
                sb.Append("</w:tc>");
            }
            sb.Append("</w:tr>");
            return sb.ToString();
        }

        /// <summary>
        /// Centered paragraphs are used for titles and signatures; all others are justified. Line
        /// value 360 with rule auto is one and a half lines. When text is null or empty, no run is
        /// written, which is how blank spacer lines are made.
        /// </summary>
        private static string MakeParagraph(string text, bool bold, bool centered) {
            var sb = new StringBuilder();
            sb.Append("<w:p>");
            sb.Append("<w:pPr>");
            sb.Append(centered ? "<w:jc w:val=\"center\"/>" : "<w:jc w:val=\"both\"/>");
            sb.Append("<w:spacing w:line=\"360\" w:lineRule=\"auto\"/>");
            sb.Append("</w:pPr>");
            if (!string.IsNullOrEmpty(text))
                sb.Append($"<w:r>{RPr(bold)}<w:t xml:space=\"preserve\">{EscapeXml(text)}</w:t></w:r>");
            sb.Append("</w:p>");
            return sb.ToString();
        }

        /// <summary>
        /// Always justified. Each RunInfo becomes its own run so that bold can change mid-sentence;
        /// a null Text becomes an empty run through EscapeXml.
        /// </summary>
        private static string MakeMixedParagraph(RunInfo[] runs) {
            var sb = new StringBuilder();
            sb.Append("<w:p>");
            sb.Append("<w:pPr>");
            sb.Append("<w:jc w:val=\"both\"/>");
            sb.Append("<w:spacing w:line=\"360\" w:lineRule=\"auto\"/>");
            sb.Append("</w:pPr>");
            foreach (var r in runs)
                sb.Append($"<w:r>{RPr(r.Bold)}<w:t xml:space=\"preserve\">{EscapeXml(r.Text)}</w:t></w:r>");
            sb.Append("</w:p>");
            return sb.ToString();
        }

        /// <summary>
        /// Shared run formatting: Arial for all three script slots at 24 half-points, which is 12
        /// pt, with w:b added only for bold runs.
        /// </summary>
        private static string RPr(bool bold) =>
            "<w:rPr><w:rFonts w:ascii=\"Arial\" w:hAnsi=\"Arial\" w:cs=\"Arial\"/><w:sz w:val=\"24\"/><w:szCs w:val=\"24\"/>" +
            (bold ? "<w:b/>" : "") +
            "</w:rPr>";

        /// <summary>
        /// The ampersand is replaced first so the entities made by the later replacements are not
        /// escaped again. For example "A &amp; &lt;B&gt;" becomes "A &amp;amp; &amp;lt;B&amp;gt;".
        /// </summary>
        private static string EscapeXml(string text) {
            if (string.IsNullOrEmpty(text)) return "";
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// One leg of the perimeter with all values pre-formatted as strings. The narrative reads
        /// VertDe, coordinates, azimuth, distance and neighbour, while the letter tables also read
        /// VertPara.
        /// </summary>
        public class SegmentoMemorial {
            public string VertDe { get; set; }
            public string VertPara { get; set; }
            public string Azimute { get; set; }
            public string Distancia { get; set; }
            public string CoordN { get; set; }
            public string CoordE { get; set; }
            public string Confrontante { get; set; }
        }

        /// <summary>
        /// A neighbour's letter. Nome is printed in the statement and the signature block, and each
        /// inner list of Trechos is one stretch of shared boundary.
        /// </summary>
        public class CartaConfrontante {
            public string Nome { get; set; }
            public List<List<SegmentoMemorial>> Trechos { get; set; } = new List<List<SegmentoMemorial>>();
        }

        /// <summary>
        /// A piece of paragraph text with its own bold flag, used to build mixed-format paragraphs.
        /// </summary>
        private class RunInfo {
            public string Text { get; set; }
            public bool Bold { get; set; }
        }
    }
}
