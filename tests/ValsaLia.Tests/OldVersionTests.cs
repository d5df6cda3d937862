using Xunit;

namespace ValsaLia.Tests
{
    // A rule of the older WebForms version (library ValsaLia) that needs no database: the keyed MD5
    // that passwords are stored with. Md5.Jiami (the form the pages call) and Md5.Get_Md5 add, byte by
    // byte, MD5(s) and MD5("YOUR_HASH_KEY") and write each sum in hex, padded to 2 digits.
    public class OldVersionTests
    {
        // Worked out apart from the project (Python hashlib):
        // MD5("admin")         = 21232f297a57a5a743894a0e4a801fc3
        // MD5("YOUR_HASH_KEY") = fef61cf08fb4be90a00686bf837f2426
        // byte sums 0x21+0xfe = 11f, 0x23+0xf6 = 119, ... (a sum over 0xff gives 3 digits).
        private const string AdminHash = "11f1194b11910910b163137e38fd0cdcdff43e9";

        [Fact]
        public void Md5_Jiami_is_the_keyed_md5_of_the_password()
        {
            var md5 = new ValsaLia.Md5();
            Assert.Equal(AdminHash, md5.Jiami("admin"));
            Assert.Equal(AdminHash, md5.Get_Md5("admin"));
        }
    }
}
