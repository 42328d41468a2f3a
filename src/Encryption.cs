/*
 * Implements the ChaCha20 stream cipher over a 16-word state. GenerateKeystream lays out fixed
 * constants, a 256-bit key, a block position and a 12-byte nonce, runs twenty rounds of
 * QuarterRound and adds the starting state back in. EncryptBytes XORs the input with consecutive
 * 64-byte keystream blocks and advances the position once per block, so running it again with the
 * same key, nonce and start position restores the input. SCState, Key256 and EncryptionVariable
 * are the value holders passed between these steps.
 */
using System;
using System.Collections.Generic;

namespace TachyonLink
{
    public class SCState
    {
        public UInt32[] words = new UInt32[16];

        public SCState() { }

        /// <summary>
        /// Copies the words into a new array, so the rounds, which change the working state in
        /// place, leave this copy intact for the final addition.
        /// </summary>
        public SCState(SCState other)
        {
            words = new UInt32[other.words.Length];
            for (int i = 0; i < other.words.Length; i++) { words[i] = other.words[i]; }
        }

        public byte[] Bytes
        {
            get
            {
                // Each word becomes four bytes in BitConverter's machine order, which gives 64
                // bytes for the usual 16 words.
                var arr = new byte[words.Length * 4];
                for (int i = 0; i < words.Length; i ++)
                {
                    BitConverter.GetBytes(words[i]).CopyTo(arr, i * 4);
                }
                return arr;
            }
        }
    }

    public struct Key256
    {
        public UInt32[] words;

        public Key256(UInt32[] words)
        {
            if (words.Length != 8) { throw new ArgumentException("Invalid key size"); }
            // Keeps the caller's array itself, not a copy.
            this.words = words;
        }

        public Key256(UInt32 repeatedWord)
        {
            this.words = new UInt32[8];
            for (int i = 0; i < this.words.Length; i++) { this.words[i] = repeatedWord; }
        }
    }

    public struct EncryptionVariable
    {
        public UInt32 Position;
        public byte[] Nonce;

        public EncryptionVariable(UInt32 position, byte[] nonce)
        {
            if (nonce == null || nonce.Length != 12) { throw new ArgumentException("Invalid nonce size"); }
            Position = position;
            Nonce = nonce;
        }

        public byte[] Bytes
        {
            get
            {
                // Four position bytes followed by the twelve nonce bytes.
                var arr = new byte[16];
                BitConverter.GetBytes(Position).CopyTo(arr, 0);
                Nonce.CopyTo(arr, 4);
                return arr;
            }
        }
    }


    class ChaCha20
    {
        private const int rounds = 20;

        private static readonly UInt32[] constant = { 0x61707865u, 0x3320646Eu, 0x79622D32u, 0x6B206574u };

        public static byte[] EncryptBytes(byte[] bytes, Key256 key, byte[] nonce, UInt32 pos = 0)
        {
            var encrypted = new byte[bytes.Length];
            // Built before the loop, so a nonce that is not 12 bytes throws even for empty input.
            var variable = new EncryptionVariable(pos, nonce);
            var counter = 0;
            byte[] keystream = null;

            for (int i = 0; i < encrypted.Length; i++)
            {
                // A fresh block is made every 64 bytes. For 100 input bytes, block pos covers
                // bytes 0 to 63 and block pos+1 supplies bytes 64 to 99.
                if (counter == 0)
                {
                    keystream = GenerateKeystream(key, variable).Bytes;
                    variable.Position++;
                }

                encrypted[i] = (byte)(bytes[i] ^ keystream[counter++]);
                counter %= 64;
            }
            return encrypted;
        }

        public static SCState GenerateKeystream(Key256 key, EncryptionVariable variable)
        {
            var state = new SCState();

            // Fill in the constants
            state.words[0] = constant[0];
            state.words[1] = constant[1];
            state.words[2] = constant[2];
            state.words[3] = constant[3];

            // Fill in the key
            for (int i = 0; i < key.words.Length; i++)
            {
                state.words[i + 4] = key.words[i];
            }

            // Fill in the position
            state.words[12] = variable.Position;

            // Fill in the nonce
            for (int i = 0; i < 3; i++)
            {
                state.words[i + 13] = BitConverter.ToUInt32(variable.Nonce, i * 4);
            }

            // Finally, the original state
            var originalState = new SCState(state);

            // Here goes the magic
            for (int i = 0; i < rounds; i += 2)
            {
                QuarterRound(ref state.words[0], ref state.words[4], ref state.words[8], ref state.words[12]);
                QuarterRound(ref state.words[1], ref state.words[5], ref state.words[9], ref state.words[13]);
                QuarterRound(ref state.words[2], ref state.words[6], ref state.words[10], ref state.words[14]);
                QuarterRound(ref state.words[3], ref state.words[7], ref state.words[11], ref state.words[15]);

                QuarterRound(ref state.words[0], ref state.words[5], ref state.words[10], ref state.words[15]);
                QuarterRound(ref state.words[1], ref state.words[6], ref state.words[11], ref state.words[12]);
                QuarterRound(ref state.words[2], ref state.words[7], ref state.words[8], ref state.words[13]);
                QuarterRound(ref state.words[3], ref state.words[4], ref state.words[9], ref state.words[14]);
            }

            // Adds the starting words back, wrapping modulo 2^32, as the last step of the block
            // function.
            for (int i = 0; i < state.words.Length; i++)
            {
                state.words[i] += originalState.words[i];
            }

            return state;
        }

        protected static void QuarterRound(ref UInt32 a, ref UInt32 b, ref UInt32 c, ref UInt32 d)
        {
            a += b;
            d ^= a;
            d = RotateLeft(d, 16);

            c += d;
            b ^= c;
            b = RotateLeft(b, 12);

            a += b;
            d ^= a;
            d = RotateLeft(d, 8);

            c += d;
            b ^= c;
            b = RotateLeft(b, 7);
        }

        public static UInt32 RotateLeft(UInt32 value, int amount)
        {
            // Called here only with 16, 12, 8 and 7, where both shifts stay within 32 bits.
            return (value << amount) | (value >> (32 - amount));
        }
    }
}
