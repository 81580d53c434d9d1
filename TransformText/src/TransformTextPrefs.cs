/*
 * Holds the Transform Text tool's saved settings as dependency properties on the ToolPreferences
 * base: automatic pasting of copied text, the chosen transform, and the window size, each with a
 * default. Only the paste setting has a change callback, and it forwards every change to
 * PasteAutomaticallyChanged.
 */
using System;
using System.Windows;
using ToolboxCommon;

namespace TransformText
{
    [ToolName("TransformText")]
    public class TransformTextPrefs : ToolPreferences
    {
        /// <summary>
        /// Raised whenever PasteTextAutomatically changes, so MainWindow can start or stop the
        /// clipboard monitor at once.
        /// </summary>
        public event Action PasteAutomaticallyChanged;

        /// <summary>
        /// WPF runs this callback only when the effective value really changes, so setting false
        /// over the default false raises nothing.
        /// </summary>
        public static readonly DependencyProperty PasteTextAutomaticallyProp = DependencyProperty.Register(nameof(PasteTextAutomatically), typeof(bool), typeof(TransformTextPrefs),
            new UIPropertyMetadata(false, (d, e) => ((TransformTextPrefs)d).PasteAutomaticallyChanged?.Invoke()));

        public bool PasteTextAutomatically
        {
            get => (bool)GetValue(PasteTextAutomaticallyProp);
            set => SetValue(PasteTextAutomaticallyProp, value);
        }

        /// <summary>
        /// Defaults to CapitalizedCase, which TransformPanel then selects on first run.
        /// </summary>
        public static readonly DependencyProperty TransformActionProp = DependencyProperty.Register(nameof(TransformAction), typeof(TransformFunction), typeof(TransformTextPrefs),
            new UIPropertyMetadata(TransformFunction.CapitalizedCase));

        public TransformFunction TransformAction
        {
            get => (TransformFunction)GetValue(TransformActionProp);
            set => SetValue(TransformActionProp, value);
        }

        /// <summary>The user's size of the Transform panel's window; it starts at the panel's minimum.</summary>
        public static readonly DependencyProperty WindowSizeProp = DependencyProperty.Register(nameof(WindowSize), typeof(Size), typeof(TransformTextPrefs),
            new UIPropertyMetadata(new Size(450, 556)));

        public Size WindowSize
        {
            get => (Size)GetValue(WindowSizeProp);
            set => SetValue(WindowSizeProp, value);
        }
    }
}
