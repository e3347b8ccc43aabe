/*
 * Holds one patient's fields as settable properties; birthday and gender are nullable so they can
 * be absent.
 */
using System;

namespace connOrca
{
    public class Patient
    {
        public string pt_id { get; set; }
        public string pt_name { get; set; }
        public string furigana { get; set; }
        public DateTime? birthday { get; set; }
        public int? gender { get; set; }
        public string gender_str { get; set; }
        public string pt_memo { get; set; }
    }
}
