using System.Text.RegularExpressions;
using EVTARIX.Misc;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class StringUtilsTests
    {
        [Fact]
        public void Gen_Random_makes_words_of_word_size()
        {
            for (int i = 0; i < 20; i++)
                Assert.Matches(new Regex("^[A-Za-z0-9]{4} [A-Za-z0-9]{4} $"), StringUtils.Gen_Random(10, 4));
        }
    }
}
