/*
 * Row classes for the four tables that WordContext exposes. They hold only auto-properties, and
 * fields such as synsetId and lexicalEntryId are plain values with no navigation properties.
 */
namespace DorleVo {
    internal class Synset {
        public string id { get; set; }
        public string baseConcept { get; set; }
        public string definition { get; set; }
    }

    internal class Statement {
        public int id { get; set; }
        public string example { get; set; }
        public string synsetId { get; set; }
    }

    internal class Lexicalentry {
        public string id { get; set; }
        public string writtenForm { get; set; }
        public string partOfSpeech { get; set; }
        public string wordRoot { get; set; }
        public string pronunciation { get; set; }
    }

    /// <summary>
    /// Each row pairs one synsetid with one lexicalEntryId.
    /// </summary>
    internal class Sense {
        public string id { get; set; }
        public string synsetid { get; set; }
        public string lexicalEntryId { get; set; }
    }
}
