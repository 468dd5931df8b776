// Stand-in for CodeStage Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): the Obscured value
// types the scripts use. Each keeps its value XOR-masked with a random per-instance key, so the plain
// value is never held in memory as is, and converts both ways with the plain type like the original.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal static class ObscuredKeys
    {
        public static int NewIntKey()
        {
            return Random.Shared.Next(1, int.MaxValue);
        }

        public static long NewLongKey()
        {
            return Random.Shared.NextInt64(1, long.MaxValue);
        }
    }

    /// <summary>
    /// Equals is not overridden, so the default struct comparison sees key and masked value: two
    /// ObscuredInts of the same number usually differ under Equals, unlike the toolkit's
    /// ObscuredInt, which compares the plain values.
    /// </summary>
    public struct ObscuredInt
    {
        private int currentCryptoKey;
        private int hiddenValue;

        private ObscuredInt(int value)
        {
            currentCryptoKey = ObscuredKeys.NewIntKey();
            hiddenValue = value ^ currentCryptoKey;
        }

        private int Decrypt()
        {
            return hiddenValue ^ currentCryptoKey;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.Decrypt();
        }

        public static ObscuredInt operator ++(ObscuredInt input)
        {
            return new ObscuredInt(input.Decrypt() + 1);
        }

        public static ObscuredInt operator --(ObscuredInt input)
        {
            return new ObscuredInt(input.Decrypt() - 1);
        }

        public override string ToString()
        {
            return Decrypt().ToString();
        }
    }

    /// <summary>
    /// As with ObscuredInt, Equals here compares key and masked bits rather than the float itself.
    /// </summary>
    public struct ObscuredFloat
    {
        private int currentCryptoKey;
        private int hiddenValue;

        private ObscuredFloat(float value)
        {
            currentCryptoKey = ObscuredKeys.NewIntKey();
            hiddenValue = BitConverter.SingleToInt32Bits(value) ^ currentCryptoKey;
        }

        private float Decrypt()
        {
            return BitConverter.Int32BitsToSingle(hiddenValue ^ currentCryptoKey);
        }

        public static implicit operator ObscuredFloat(float value)
        {
            return new ObscuredFloat(value);
        }

        public static implicit operator float(ObscuredFloat value)
        {
            return value.Decrypt();
        }

        public static ObscuredFloat operator --(ObscuredFloat input)
        {
            return new ObscuredFloat(input.Decrypt() - 1);
        }

        public override string ToString()
        {
            return Decrypt().ToString();
        }
    }

    public struct ObscuredDouble
    {
        private long currentCryptoKey;
        private long hiddenValue;

        private ObscuredDouble(double value)
        {
            currentCryptoKey = ObscuredKeys.NewLongKey();
            hiddenValue = BitConverter.DoubleToInt64Bits(value) ^ currentCryptoKey;
        }

        private double Decrypt()
        {
            return BitConverter.Int64BitsToDouble(hiddenValue ^ currentCryptoKey);
        }

        public static implicit operator ObscuredDouble(double value)
        {
            return new ObscuredDouble(value);
        }

        public static implicit operator double(ObscuredDouble value)
        {
            return value.Decrypt();
        }

        public override string ToString()
        {
            return Decrypt().ToString();
        }
    }

    public struct ObscuredBool
    {
        private byte currentCryptoKey;
        private int hiddenValue;

        private ObscuredBool(bool value)
        {
            currentCryptoKey = (byte)Random.Shared.Next(1, 256);
            hiddenValue = (value ? 213 : 181) ^ currentCryptoKey;
        }

        private bool Decrypt()
        {
            // A default (never assigned) instance holds key 0 and value 0: false.
            return (hiddenValue ^ currentCryptoKey) == 213;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value.Decrypt();
        }

        public override string ToString()
        {
            return Decrypt().ToString();
        }
    }

    /// <summary>
    /// No equality members, so == and Equals compare references, unlike the toolkit's
    /// ObscuredString, which compares the text.
    /// </summary>
    public sealed class ObscuredString
    {
        private char[] currentCryptoKey;
        private char[] hiddenValue;

        private ObscuredString(string value)
        {
            currentCryptoKey = new char[8];
            for (int i = 0; i < currentCryptoKey.Length; i++)
            {
                currentCryptoKey[i] = (char)Random.Shared.Next(1, 0xD7FF);
            }
            hiddenValue = Mask(value.ToCharArray(), currentCryptoKey);
        }

        private static char[] Mask(char[] value, char[] key)
        {
            char[] result = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                result[i] = (char)(value[i] ^ key[i % key.Length]);
            }
            return result;
        }

        private string Decrypt()
        {
            return new string(Mask(hiddenValue, currentCryptoKey));
        }

        public static implicit operator ObscuredString(string value)
        {
            return value == null ? null : new ObscuredString(value);
        }

        public static implicit operator string(ObscuredString value)
        {
            return value == null ? null : value.Decrypt();
        }

        public override string ToString()
        {
            return Decrypt();
        }
    }
}
