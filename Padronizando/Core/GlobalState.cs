using System;
using System.Collections.Generic;

namespace Padronizando.Core
{
    /// <summary>
    /// Shared state for all PADRONIZANDO commands.
    /// </summary>
    public static class GlobalState
    {
        /// <summary>PathPadrao = path of the Support folder.</summary>
        public static string PathPadrao { get; set; }

        /// <summary>IntMalha: the grid interval typed in the grid dialog.</summary>
        public static string IntMalha { get; set; }

        /// <summary>Licenca: 0 = not licensed, 1 = licensed.</summary>
        public static int Licenca { get; set; } = 0;

        /// <summary>FlagInit: has the app been initialized (scale and text height confirmed)?</summary>
        public static bool FlagInit { get; set; } = false;

        /// <summary>Escala (scale denominator, e.g. "1000" for 1:1000).</summary>
        public static string Escala { get; set; } = "1000";

        /// <summary>HText — text height.</summary>
        public static string HText { get; set; } = "2";

        /// <summary>FlagHText: the text height follows the scale.</summary>
        public static bool FlagHText { get; set; } = true;

        /// <summary>FlagIntMalha: the grid interval follows the scale instead of IntMalha.</summary>
        public static bool FlagIntMalha { get; set; } = true;

        /// <summary>NeXy: grid labels, 1 = N / E, 2 = X / Y.</summary>
        public static int NeXy { get; set; } = 1;

        /// <summary>EspacoTalude: spacing between slope ticks.</summary>
        public static string EspacoTalude { get; set; } = "1";

        /// <summary>Nome da área (área name).</summary>
        public static string NomeArea { get; set; } = "";

        /// <summary>Fuso (coordinate zone).</summary>
        public static int Fuso { get; set; } = 0;

        /// <summary>KmlLineWidth: line width of the exported KML.</summary>
        public static string KmlLineWidth { get; set; } = "3.0";

        /// <summary>Active layer names, refreshed from Support/layers.txt.</summary>
        public static List<string> Layers { get; set; } = new List<string>();

        /// <summary>
        /// On the first invocation, show a modal dialog so the user confirms
        /// scale/text height before the actual command runs.
        /// </summary>
        public static void EnsureInitialized(string commandName)
        {
            // Runs only once per session; after the first command, later commands skip both
            // dialogs.
            if (FlagInit) return;

            // Alert dialog first, then ScaleDialog
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
                new Dialogs.AlertDialog(
                    $"Por favor configure a ESCALA e ALTURA DO TEXTO na tela a seguir.\n\n" +
                    $"O comando {commandName} será executado em seguida",
                    "Configuração necessária"));

            // The scale dialog's result is not checked, so closing it with Cancel still marks the
            // app as initialized.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
                new Dialogs.ScaleDialog());

            // Set only after both modal dialogs return, so an exception in either leaves the
            // prompt to run again on the next command.
            FlagInit = true;
        }

        /// <summary>
        /// Read layers.txt from the Support folder, replacing (not appending) the
        /// layer list.
        /// </summary>
        public static void LoadLayers()
        {
            // Cleared first, so a missing folder or file leaves an empty list rather than stale
            // entries.
            Layers.Clear();
            if (string.IsNullOrEmpty(PathPadrao)) return;

            string layersFile = System.IO.Path.Combine(PathPadrao, "layers.txt");
            if (!System.IO.File.Exists(layersFile)) return;

            foreach (string line in System.IO.File.ReadAllLines(layersFile))
            {
                var trimmed = line.Trim();
                // Blank lines and repeated names are skipped; comparison is case-sensitive, so
                // "Lote" and "LOTE" both stay.
                if (!string.IsNullOrEmpty(trimmed) && !Layers.Contains(trimmed))
                {
                    Layers.Add(trimmed);
                }
            }
        }

        /// <summary>Convert scale denominator to the numeric multiplier (e.g. "1000" -> 1.0).</summary>
        public static double FatorEscala
        {
            get
            {
                // Example: "500" gives 0.5 and "2000" gives 2.0; a non-integer such as "1000.5" or
                // an empty string falls back to 1.0.
                if (int.TryParse(Escala, out int val))
                    return val / 1000.0;
                return 1.0;
            }
        }
    }
}
