/*
 * Groups a batch of conversion engines under one id and derives counts and byte totals from their
 * flags. LINQ recomputes these on every read, so they always reflect the engines' current state.
 * The constructor subscribes to each engine's failure event, which stops the engine and shows a
 * modal error. FinalPath stays unset until the owner assigns it when the batch finishes.
 */
using ConvertCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolboxCommon;

namespace ConvertAudio {
    public class MultiConversionsInfo {
        public string Id { get; set; }
        /// <summary>
        /// Held by reference, so clearing this list elsewhere drops every count and total to zero.
        /// </summary>
        public List<ConvertCommon.ConvertEngine> conversions { get; set; }
        /// <summary>
        /// Includes failed engines.
        /// </summary>
        public int TotalConversions { get { return conversions.Count; } }
        public int ReadyConversions {
            get {
                // An engine counts only when it is ready and not failed. Example: 5 engines, 2
                // ready, 1 failed gives ReadyConversions 2, Conversions 4 and FailedConversions 1.
                return conversions.Count(x => x.IsReady && !x.IsFailed);
            }
        }
        public int Conversions {
            get {
                return conversions.Count(x => !x.IsFailed);
            }
        }
        public int FailedConversions {
            get {
                return conversions.Count(x => x.IsFailed);
            }
        }
        public long TotalCurrentSize {
            get {
                return conversions.Sum(x => x.Size);
            }
        }
        public long TotalSize {
            get {
                return conversions.Sum(x => x.TotalSize);
            }
        }

        public string FinalPath { get; set; }
        public MultiConversionsInfo(string id, List<ConvertCommon.ConvertEngine> conversions) {
            this.Id = id;
            this.conversions = conversions;

            foreach (var convertItem in conversions) {
                convertItem.ConversionFailed += onConversionFailed;
            }

        }

        private void onConversionFailed(ConvertEngine conversion, ConvertEngine.ConversionState state) {
            // With IsRunning cleared, the engine no longer matches the running filter used when
            // finished files are moved.
            conversion.IsRunning = false;
            switch (state) {
                case ConvertEngine.ConversionState.NoAudioStream:
                    ToolboxCommon.Controls.MsgBox.showModal(String.Format(Properties.Strings.errNoAudio, conversion.VideoFile),
                        Properties.Strings.toolName, ToolboxCommon.Controls.MsgBoxButton.OK, ToolboxCommon.Controls.MsgBoxImage.Error);
                    break;
                case ConvertEngine.ConversionState.Failed:
                // Failed and TimeOut share one message; any other state shows nothing.
                case ConvertEngine.ConversionState.TimeOut:
                    ToolboxCommon.Controls.MsgBox.showModal(String.Format(Properties.Strings.errFailConversion, conversion.VideoFile),
                        Properties.Strings.errFailConversionDesc, ToolboxCommon.Controls.MsgBoxButton.OK, ToolboxCommon.Controls.MsgBoxImage.Error);
                    break;
            }
        }
    }
}
