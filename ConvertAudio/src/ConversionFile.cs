/*
 * Serializable record of one past conversion: name, output path, invalid flag, status text and a
 * multi-file flag.
 */
using System;

namespace ConvertAudio {
    [Serializable]
    public class ConversionFile {
        public string AudioName { get; set; }
        public string AudioPath { get; set; }
        public bool IsInvalid { get; set; }
        public string ConvertStatus { get; set; }
        public bool isMultiFiles { get; set; }
    }
}
