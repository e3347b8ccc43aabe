/*
 * Runs connOrca as its own process and checks what it prints when settings.ini is missing or
 * unencrypted and when the arguments are wrong.
 */
using Xunit;

namespace connOrca.Tests
{
    public class CheckTests
    {
        [Fact]
        public void SettingsMissingOrNotEncrypted()
        {
            // No settings.ini gives NotExist; a plain-text value gives error, each without a
            // newline.
            Assert.Equal("NotExist", ProgramRun.Output(ProgramRun.Folder(null), "1"));
            Assert.Equal("error", ProgramRun.Output(ProgramRun.Folder("DB server port=8000\n"), "1"));
        }

        // the shipped settings.ini beside the program
        [Theory]
        [InlineData("IDが不正です。\n", "12a")]
        [InlineData("引数が不正です。\n", "/x", "山田")]
        [InlineData("引数の数が不正です。\n")]
        [InlineData("引数の数が不正です。\n", "/k", "山田", "太郎")]
        public void Arguments(string expected, params string[] args)
        {
            Assert.Equal(expected, ProgramRun.Output(AppContext.BaseDirectory, args));
        }

        [Fact]
        public void SearchTextWithSqlCharacters()
        {
            // Quotes, percent and underscore in the search text are refused like a bad switch.
            foreach (string name in new[] { "山'田", "山\"田", "山%", "山_" })
                Assert.Equal("引数が不正です。\n", ProgramRun.Output(AppContext.BaseDirectory, "/k", name));
        }
    }
}
