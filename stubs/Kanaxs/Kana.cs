// Stand-in for the Kanaxs library (CSharp.Japanese.Kanaxs), which NuGet does not serve:
// only Kana.ToHankakuKana, the one member connOrca calls.
using System.Text;

namespace CSharp.Japanese.Kanaxs
{
    public static class Kana
    {
        private const string Zenkaku = "ァアィイゥウェエォオカキクケコサシスセソタチッツテトナニヌネノハヒフヘホマミムメモャヤュユョヨラリルレロワヲンー。「」、・\u3099\u309A";
        private const string Hankaku = "ｧｱｨｲｩｳｪｴｫｵｶｷｸｹｺｻｼｽｾｿﾀﾁｯﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓｬﾔｭﾕｮﾖﾗﾘﾙﾚﾛﾜｦﾝｰ｡｢｣､･ﾞﾟ";

        // 全角カタカナを半角カタカナに (濁音・半濁音は清音と濁点・半濁点の二文字に)
        public static string ToHankakuKana(string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                string parts = c >= 'ァ' && c <= 'ヴ' ? c.ToString().Normalize(NormalizationForm.FormD) : c.ToString();
                foreach (char part in parts)
                {
                    int index = Zenkaku.IndexOf(part);
                    result.Append(index < 0 ? part : Hankaku[index]);
                }
            }
            return result.ToString();
        }
    }
}
