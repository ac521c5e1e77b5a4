using GarlaDor.Common;

namespace GarlaDor.Http
{
    /// <summary>
    ///     default class name: CLicenseServer
    /// </summary>
    public class LicenseServer
    {
        /// <summary>
        ///     A boolean flag which indicates that this class
        ///     has already passed a license verification process
        /// </summary>
        private bool isVerified = false; /// <summary>
        /// The string transposing count value which is used to produce the
        /// the license key.
        /// </summary>
        private int keyLength = 10; /// <summary>
        /// The member variable which holds the license key
        /// </summary>
        private string licenseKey = "";

        /// <summary>
        ///     default class name: CLicenseServer
        /// </summary>
        public LicenseServer()
        {
        }

        /// <summary>
        /// Created on first use and kept in LICENSE_SERVER; the public constructor still allows
        /// other instances.
        /// </summary>
        public static LicenseServer GET_Instance()
        {
            if (LICENSE_SERVER == null)
            {
                LICENSE_SERVER = new LicenseServer();
            }

            return LICENSE_SERVER;
        }


        /// <summary>
        ///     Compares the input with a private key which is calculated by
        ///     the class itself.
        /// </summary>
        /// <param name="key">a private key to verify</param>
        /// <returns>true, if the licstr is valid</returns>
        public bool IsValidKey(string key)
        {
            // The key must split on '_' into exactly three parts. The middle part is the start
            // offset into the encoded seed, and the keyLength chars found there must occur
            // somewhere in the key. A non-numeric or out-of-range offset lands in the catch and
            // gives false.
            bool _rslt = false;

            try
            {
                // EncodeKeySource subtracts the current year, so the expected substring changes
                // with the calendar year. A key from one year does not match in the next.
                string _key = EncodeKeySource(Constants.Seed);

                char[] splitter = new char[1] {'_'};
                string[] _splitted = key.Split(splitter);

                if (_splitted.Length == 3)
                {
                    string _threemaldas = _key.Substring(int.Parse(_splitted[1]),
                        keyLength);

                    if ((_threemaldas != "") && (key.IndexOf(_threemaldas) >= 0))
                    {
                        _rslt = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
            }

            // isVerified is overwritten on every call, including failed ones.
            isVerified = _rslt;
            return _rslt;
        }


        /// <summary>
        ///     Compares the license key which is configured using method
        ///     SetKey with a private key. The private key is determined by
        ///     the class itself.
        /// </summary>
        /// <returns>true, if the private and the input key are equal</returns>
        public bool IsValidKey()
        {
            bool _rslt = false;

            try
            {
                string _key = EncodeKeySource(Constants.Seed);
                // With no key set, the default key is generated and stored before checking.
                if (licenseKey == "")
                {
                    GenerateDefaultKey();
                }

                char[] splitter = new char[1] {'_'};
                string[] _splitted = licenseKey.Split(splitter);

                if (_splitted.Length == 3)
                {
                    string _threemaldas = _key.Substring(int.Parse(_splitted[1]),
                        keyLength);

                    if ((_threemaldas != "") && (licenseKey.IndexOf(_threemaldas) >= 0))
                    {
                        _rslt = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
            }

            isVerified = _rslt;
            return _rslt;
        }


        /// <summary>
        ///     Creates a private license key and returns this key
        ///     to the caller.
        /// </summary>
        /// <returns>the private key</returns>
        public string GetKey()
        {
            try
            {
                if (licenseKey == "")
                {
                    GenerateDefaultKey();
                }
            }
            catch (System.Exception ex)
            {
            }

            return licenseKey;
        }


        /// <summary>
        ///     Configures a user provided key for the identification
        ///     of a license.
        /// </summary>
        /// <param name="key">the license key</param>
        public void SetKey(string key)
        {
            licenseKey = key;
        }


        /// <summary>
        ///     Gets the string length value which is used transposing the
        ///     key.
        /// </summary>
        /// <returns>the String transposing count value.</returns>
        public int GetKeyLength()
        {
            return keyLength;
        }


        /// <summary>
        ///     Use this methode, if you want to configure the string 
        ///     length of the key.
        /// </summary>
        /// <param name="length">the string abbrevation</param>
        public void SetKeyLength(int length)
        {
            keyLength = length;
        }


        /// <summary>
        ///     Use this method, if you want to configure the string length
        ///     value of the string abbrevation by using a string which was
        ///     previously created using the method GenerateKey().
        /// </summary>
        /// <param name="key">the key whcih was created using GenerateKey()</param>
        /// <returns>the current string abbrevation length</returns>
        public int SetKeyLengthFromKey(string key)
        {
            if ((key != null) && (key != ""))
            {
                char[] splitter = new char[1] {'_'};
                string[] _splitted = key.Split(splitter);

                if (_splitted.Length == 3)
                {
                    // The key length comes from the third part's length; e.g. "G4BI_12_abcdefghij"
                    // sets it to 10.
                    int _transp_cnt = _splitted[2].Length;
                    keyLength = _transp_cnt;
                }
            }

            return keyLength;
        }


        /// <summary>
        ///     Creates a while privately and anonymously used license
        ///     key which can be configured for transaction usement
        ///     using the method SetKey(string). The resulting license
        ///     key can be checked using the method IsValidKey().
        /// </summary>
        /// <returns>the created license key</returns>
        public string GenerateKey()
        {
            string _rslt = "";

            try
            {
                string _key = EncodeKeySource(Constants.Seed);

                int _size = _key.Length;

                // Seeded with the millisecond, so there are only 1000 possible sequences.
                System.Random ran = new System.Random(System.DateTime.Now.Millisecond);

                // Next returns 0 to _size - keyLength - 1, so the substring always fits. With a
                // size of 40 and a key length of 10, the start is 0 to 29. If the encoded string
                // is shorter than keyLength, Next throws and an empty string is returned.
                int _begin = ran.Next(_size - keyLength);

                licenseKey = "G4BI_" + _begin + "_" + _key.Substring(_begin, keyLength);

                _rslt = licenseKey;
            }
            catch (System.Exception ex)
            {
            }

            return _rslt;
        }


        public string GenerateDefaultKey()
        {
            string _rslt = "";

            try
            {
                string _key = EncodeKeySource(Constants.Seed);

                int _size = _key.Length,
                    _beg_ofst = 2006;

                // The fixed offset needs an encoded string longer than its value plus keyLength.
                // Otherwise Substring throws, licenseKey stays unchanged and an empty string is
                // returned.
                licenseKey = "G4BI_" + _beg_ofst + "_" + _key.Substring(_beg_ofst, keyLength);

                _rslt = licenseKey;
            }
            catch (System.Exception ex)
            {
            }

            return _rslt;
        }


        /// <summary>
        ///     Derives a key string out of a string. 
        /// </summary>
        /// <param name="source">the string as input, e.g.: Mickey Mouse</param>
        /// <returns>the base64 encoded key string out of the string as input</returns>
        public string EncodeKeySource(string source)
        {
            string rslt = "";

            try
            {
                // ASCII turns every non-ASCII char into '?'.
                byte[] _bInt = System.Text.Encoding.ASCII.GetBytes(source);

                /// The number of 32 bit blocks is
                /// the string length - 4 / 4
                int spread = (_bInt.Length - 4) / 4;

                int[] spreads = new int[spread];
                int integer32size = 4;
                int spready = 0;

                /// Cutting the byte string in blocks with the lenght of 32 bits
                /// Generating a list of integers because we want
                /// to calculate with each block of bytes...
                for (int i = 0; i < spread; i++)
                {
                    // BitConverter uses machine byte order both here and in GetBytes below, so the
                    // round trip stays consistent on one machine.
                    int helper = System.BitConverter.ToInt32(_bInt,
                        spready);
                    spready += integer32size;

                    spreads[i] = helper;
                }

                /// an easy manipulation of the content...
                for (int i = 0; i < spread; i++)
                {
                    // Unchecked arithmetic, so a result below int.MinValue wraps around.
                    spreads[i] = spreads[i] - System.DateTime.Now.Year;
                }

                /// We want to return a string and not a integer list...
                byte[] bByteString = new byte[spreads.Length * integer32size];
                spready = 0;

                for (int i = 0; i < spread; i++)
                {
                    byte[] bHelper = System.BitConverter.GetBytes(spreads[i]);

                    System.Array.Copy(bHelper,
                        0,
                        bByteString,
                        spready,
                        integer32size);
                    spready += integer32size;
                }

                /// Creating a base64 string identifier
                rslt = System.Convert.ToBase64String(bByteString,
                    0,
                    bByteString.Length);
            }
            catch (System.Exception ex)
            {
            }

            return rslt;
        }

        /// <summary>
        /// Public and set lazily by GET_Instance; assigning it directly replaces the shared
        /// instance.
        /// </summary>
        public static LicenseServer LICENSE_SERVER = null;
    }
}
