namespace PhoneBrowseUI.MessageInformation
{
    /// <summary>
    /// One note as NoteViewModel hands it to Note_Manager for an insert or a modify.
    /// </summary>
    public class LibNotesInfor
    {
        public string ID { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public string ContentType { get; set; }
        public string Author { get; set; }
        public string CreateDate { get; set; }
        public string ModifiedDate { get; set; }
    }
}
