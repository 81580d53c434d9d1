/*
 * Computes a file's digest on a thread-pool thread with the algorithm chosen in the preferences
 * and reports the lowercase hex text through completion, failure or cancel events. A caller sets
 * FilePath, subscribes to the events and then calls start; cancel trips the token that the running
 * computation checks. The nested CRC type fits a table-driven 32-bit CRC into the HashAlgorithm
 * pipeline, so it is used exactly like MD5 or the SHA family.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ToolboxCommon;

namespace VerifyChecksum
{
    public class HashAlgorithms
    {
        /// <summary>
        /// These events are raised on the thread-pool thread doing the work, so any handler that
        /// touches WPF controls has to marshal the call to the UI thread.
        /// </summary>
        public event Action<HashAlgorithms> CalculationCompleted;
        public event Action<HashAlgorithms> CalculationFailed;
        public event Action CalculationCanceled;

        /// <summary>
        /// Fixed at construction from App.Prefs, so changing the preference later does not affect
        /// an instance that already exists.
        /// </summary>
        public ChecksumType Checksum { get; private set; }
        public string Result { get; private set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Shared by start and cancel, so cancel only affects a calculation started through this
        /// same instance.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        public HashAlgorithms() => Checksum = App.Prefs.Checksum;
        public HashAlgorithms(string filePath) : this() => FilePath = filePath;

        /// <summary>
        /// Any value not listed falls back to MD5.
        /// </summary>
        public static HashAlgorithm createHashAlgorithm(ChecksumType type) => type switch
        {
            ChecksumType.MD5 => MD5.Create(),
            ChecksumType.SHA1 => SHA1.Create(),
            ChecksumType.SHA256 => SHA256.Create(),
            ChecksumType.SHA512 => SHA512.Create(),
            ChecksumType.CRC32 => new Crc32(),
            _ => MD5.Create()
        };

        /// <summary>
        /// The returned task is not awaited here; results reach the caller only through the events
        /// and Result.
        /// </summary>
        public void start() => calculateHashAsync(FilePath, createHashAlgorithm(Checksum), cts.Token);

        public void cancel() => cts?.Cancel();

        /// <summary>
        /// Takes ownership of algorithm and disposes it when done. The returned task yields the hex
        /// digest, or null after a cancel or a failure, the same value that is left in Result.
        /// </summary>
        public async Task<string> calculateHashAsync(String path, HashAlgorithm algorithm, CancellationToken cancellationToken)
        {
            // run the calculations in a background thread
            await Task.Run(() =>
            {
                // A read error (a locked or unreadable file) is caught here too, so it reaches
                // CalculationFailed like any other failure.
                try
                {
                    using (HashAlgorithm hashAlgorithm = algorithm)
                    {
                        string hash = string.Empty;
                        using (FileStream fs = File.OpenRead(path))
                        {
                            // ComputeHash reads the whole stream first; the token is then checked
                            // once per digest byte, and a canceled token throws into the first
                            // catch. Each byte becomes two lowercase hex digits, e.g. 0x0A gives
                            // "0a", so MD5 yields 32 characters, SHA-256 64 and the CRC 8.
                            foreach (byte b in hashAlgorithm.ComputeHash(fs))
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                hash += b.ToString("x2").ToLower();
                            }
                            // Result is set first, so the completion handlers read this file's hash.
                            Result = hash;
                            CalculationCompleted?.Invoke(this);
                            return hash;
                        }
                    }
                }
                catch (OperationCanceledException e)
                {
                    // Result is cleared before the event, so handlers never see the previous
                    // file's hash.
                    Result = null;
                    CalculationCanceled?.Invoke();
                    Logging.PTLog("Task was canceled: {0}", e.Message);
                    return Result;
                }
                catch (Exception e)
                {
                    Result = null;
                    CalculationFailed?.Invoke(this);
                    Logging.PTLog("Failed to calculate Hash: {0}", e.Message);
                    return Result;
                }
            });
            
            return Result;
        }

        /// <summary>
        /// Keeps the running CRC in hash between HashCore calls, so the base class can feed the
        /// stream in blocks; Initialize resets it to the seed so the object can be reused.
        /// </summary>
        internal class Crc32 : HashAlgorithm
        {
            private const UInt32 DefaultPolynomial = 0xedb88320u;
            private const UInt32 DefaultSeed = 0xffffffffu;

            private static UInt32[] DefaultTable;

            private readonly UInt32 seed;
            private readonly UInt32[] table;
            private UInt32 hash;

            public Crc32()
                : this(DefaultPolynomial, DefaultSeed)
            {
            }

            public Crc32(UInt32 polynomial, UInt32 seed)
            {
                // The constructor refuses to run on big-endian machines.
                if (!BitConverter.IsLittleEndian)
                {
                    throw new PlatformNotSupportedException("Not supported on Big Endian processors");
                }

                this.table = InitializeTable(polynomial);
                // The seed is also stored separately so Initialize can restart from it.
                this.seed = hash = seed;
            }

            public override void Initialize()
            {
                hash = seed;
            }

            protected override void HashCore(byte[] array, int ibStart, int cbSize)
            {
                hash = CalculateHash(table, hash, array, ibStart, cbSize);
            }

            protected override byte[] HashFinal()
            {
                // The register is inverted and written most significant byte first. With no input
                // the register stays 0xFFFFFFFF, so the digest is 00 00 00 00.
                byte[] hashBuffer = UInt32ToBigEndianBytes(~hash);
                HashValue = hashBuffer;
                return hashBuffer;
            }

            public override int HashSize => 32;

            /// <summary>
            /// The static Compute overloads fill in the default seed and polynomial and return the
            /// inverted CRC as a number instead of bytes.
            /// </summary>
            public static UInt32 Compute(byte[] buffer)
            {
                return Compute(DefaultSeed, buffer);
            }

            public static UInt32 Compute(UInt32 seed, byte[] buffer)
            {
                return Compute(DefaultPolynomial, seed, buffer);
            }

            public static UInt32 Compute(UInt32 polynomial, UInt32 seed, byte[] buffer)
            {
                return ~CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
            }

            private static UInt32[] InitializeTable(UInt32 polynomial)
            {
                // Only the default polynomial's table is cached in the static field; other
                // polynomials are rebuilt on each call.
                if (polynomial == DefaultPolynomial && DefaultTable != null)
                {
                    return DefaultTable;
                }

                var createTable = new UInt32[256];
                // Entry i is the register after shifting byte i through eight rounds, XORing in
                // the polynomial whenever the bit shifted out is 1; entry 0 stays 0.
                for (int i = 0; i < 256; i++)
                {
                    var entry = (UInt32)i;
                    for (int j = 0; j < 8; j++)
                    {
                        if ((entry & 1) == 1)
                        {
                            entry = (entry >> 1) ^ polynomial;
                        }
                        else
                        {
                            entry = entry >> 1;
                        }
                    }
                    createTable[i] = entry;
                }

                if (polynomial == DefaultPolynomial)
                {
                    DefaultTable = createTable;
                }

                return createTable;
            }

            private static UInt32 CalculateHash(UInt32[] table, UInt32 seed, IList<byte> buffer, int start, int size)
            {
                var crc = seed;
                for (int i = start; i < start + size; i++)
                {
                    // Each byte is folded in by XORing it with the register's low byte to pick a
                    // table entry, then XORing that entry with the register shifted right by 8.
                    // start + size must lie within buffer.
                    crc = (crc >> 8) ^ table[buffer[i] ^ (crc & 0xff)];
                }
                return crc;
            }

            private static byte[] UInt32ToBigEndianBytes(UInt32 uint32)
            {
                // On little-endian hosts GetBytes gives 0x12345678 as 78 56 34 12; the reversal
                // yields 12 34 56 78, matching the number's written hex form.
                var result = BitConverter.GetBytes(uint32);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(result);
                }

                return result;
            }
        }
    }
}
