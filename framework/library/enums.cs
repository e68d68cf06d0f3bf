namespace framework_library
{
    /// <summary>Enumerations of the library; the numbers are those of framework_business.pNums for the same data.</summary>
    public static class enums
    {
        /// <summary>pal_oAttachment.typeId.</summary>
        public enum eAttachmentType { File = 1, Image = 2 }

        /// <summary>pal_oNote.moduleId / pal_oAttachment.moduleId: Surface for an item, Notes for a note's files.</summary>
        public enum eModule { Surface = 1, Notes = 2 }

        /// <summary>pal_oNote.typeId.</summary>
        public enum eNoteType { General = 1 }

        /// <summary>pal_oSurfaceField.surfaceFieldTypeId (pNums.FieldType.Notes and .Attachments).</summary>
        public enum eSurfaceFieldType { Notes = 27, Attachments = 28 }
    }
}
