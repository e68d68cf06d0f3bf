namespace framework_business
{
    /// <summary>The enumerations of the business layer. Values that are compared with numbers stored in the data keep their order.</summary>
    public static partial class pNums
    {
        /// <summary>pal_oUser.userType: higher values are higher access levels.</summary>
        public enum UserType { User = 1, ClientUser = 2, Staff = 3, Administrator = 4, superAdmin = 5, sys = 6, Evolution = 7 }

        /// <summary>
        /// Levels compared with pal_oUser.userType (UserType): Manager is Staff; Admin is the user (1) who fills a wizard in
        /// step by step, as surface_form.10's Page_Load decides the wizard buttons the same way PopulateSurfaceForm does (userLevelEnum.User).
        /// </summary>
        public enum Role { Manager = 3, Admin = 1 }

        /// <summary>Levels compared with pal_oUser.userType: SystemAdmin is the level surface_form.10 checks as Role.Manager.</summary>
        public enum userLevelEnum { User = 1, SystemAdmin = 3 }

        /// <summary>
        /// pal_oSurfaceField.surfaceFieldTypeId (and the recId of pal_oSurfaceFieldType).
        /// The form variants name the same type differently; names on one line share the number.
        /// Numbers fixed by the code: 1 Tab (tabs are parentId 0), 2 Group (parent of the other fields),
        /// 3 Text (new field in a group, ID number source of Age), 4 Boolean, 7 Date, 8/10/23 Label/List/Static
        /// (controlText), 11 SurfaceModal (child surface grid), 13 SurfaceInline (1:1 related surface field),
        /// 16 GroupAccordian, 18 Content, 24 Composite; 14, 19, 21, 22, 27, 28, 29 are the other types kept
        /// out of grid columns (Header, Line, Jumpbox, Button, Notes, Attachments, Table).
        /// Values: Text/Textbox in surfaceFieldValueChar, Number in surfaceFieldValueNum, Currency/Decimal in
        /// surfaceFieldValueDecimal, Date in surfaceFieldValueDate, Boolean in surfaceFieldValueBool,
        /// Picklist/Radio in surfaceFieldLookupID, CheckBoxList/MultiPicklist in surfaceFieldValueChar.
        /// </summary>
        public enum FieldType
        {
            Tab = 1, HeaderTab = 1, Child = 1,
            Group = 2, Section = 2, Container = 2,
            Text = 3, Textbox = 3, TextBox = 3, TextField = 3, TextSingle = 3, ShortText = 3, SingleLine = 3, FieldType_ShortText = 3,
            Boolean = 4, Checkbox = 4, CheckBox = 4, Bool = 4, FieldType_Boolean = 4,
            Currency = 5, CurrencyOnly = 5,
            Picklist = 6, LookupDropdown = 6, DropDownList = 6, DropdownList = 6, Lookup_Dropdown = 6, FieldType_DropDown = 6,
            Date = 7, DateField = 7, DatePick = 7, DateBox = 7, FieldType_Date = 7,
            Label = 8, LabelControl = 8, FieldType_Label = 8,
            RadioButtonList = 9, Radio = 9, RadioButton = 9, RadioButtons = 9, RadioButtonGroup = 9,
            List = 10,
            SurfaceModal = 11, ChildSurface = 11, childGrid = 11, SurfaceGrid = 11, SubSurfaceGrid = 11, Grid = 11,
            LookupAutoPostback = 12,
            SurfaceInline = 13, Relational = 13, SurfaceReference = 13,
            Header = 14, Form_Header = 14, FieldType_Heading = 14,
            File = 15, Document = 15,
            GroupAccordian = 16, Scroller = 16,
            TextArea = 17, RichTextArea = 17, MultiLineBox = 17, LongText = 17, FieldType_LongText = 17,
            Content = 18, content = 18,
            Line = 19,
            ReadOnly = 20,
            Jumpbox = 21,
            Button = 22, button = 22,
            Static = 23,
            Composite = 24,
            CheckBoxList = 25, CheckboxList = 25, CheckboxMulti = 25, Multicheckbox = 25, Multiple_CheckBoxes = 25, FieldType_CheckBoxList = 25,
            Number = 26, Numbers = 26, NumberBox = 26, Num = 26, WholeNumber = 26, Integer = 26, NumbersOnly = 26, numeric = 26, Numeric = 26, NumericTextBox = 26, A_Number = 26, FieldType_Integer = 26,
            Notes = 27, SubSurfaceNote = 27,
            Attachments = 28, Attachment = 28, SubSurfaceAttachment = 28,
            Table = 29,
            Decimal = 30, DecimalBox = 30, DecimalTextBox = 30, A_Decimal = 30, FieldType_Decimal = 30,
            TrueFalse = 31,
            Color = 32, ColorPicker = 32,
            Image = 33, ImageUpload = 33, Photo = 33, PicturePicker = 33,
            HiddenText = 34,
            Calculation = 35, Calculated = 35, Formatter = 35,
            Email = 36,
            Phone = 37, PhoneNumber = 37,
            Address = 38, AddressField = 38,
            Gender = 39,
            Time = 40, FieldType_Time = 40,
            Signature = 41,
            MultiPicklist = 42, LookupList = 42, MultiSelect = 42, MultiSelectDropDown = 42, FieldType_MultipleSelect = 42,
            CapablesLookup = 43, AJAX = 43,
            CustomControl = 44,
            RichTextAreaAdv = 45,
            DatePickMY = 46,
            Lookup = 47,
            DropDown = 48, SingleSelectath = 48,
            AutoNumber = 49,
            Captcha = 50,
            CityList = 51,
            Combination = 52,
            Contact = 53,
            Content_Header = 54,
            Control = 55,
            CountryList = 56,
            currencyAction = 57,
            DatePicker = 58,
            DatePickerMY = 59,
            DB1Manual = 60,
            DetailIdentifier = 61,
            Divide = 62,
            DropDownPlusText = 63,
            Dynamic = 64,
            FieldType_DateRange = 65,
            FieldType_DateTime = 66,
            FieldType_DateTimeHour = 67,
            FieldType_DateTimeHourMinute = 68,
            FieldType_DateTimeHourMinuteRange = 69,
            FieldType_DateTimeHourRange = 70,
            FieldType_DateTimeRange = 71,
            FieldType_LookUp = 72,
            FieldType_MultiAddress = 73,
            FieldType_SignedFloat = 74,
            FieldType_SignedInt = 75,
            FieldType_TimeRange = 76,
            FieldType_UnsignedFloat = 77,
            FieldType_UnsignedInt = 78,
            FieldType_YesNo = 79,
            Folder = 80,
            Footer = 81,
            GoogleMap = 82,
            Hosting = 83,
            Html = 84,
            Hyperlink = 85,
            ImageCrop = 86,
            ImageCropSquare = 87,
            ImageMultiple = 88,
            ImageNoResize = 89,
            Information = 90,
            ListBox = 91,
            Logging = 92,
            Lookup_ListBox = 93,
            LookupCalculation = 94,
            LookupMulti = 95,
            MaskedBox = 96,
            MultiDropDown = 97,
            MultipleSelectScroll = 98,
            Multirange = 99,
            MultiSelectath = 100,
            MultiSelectth = 101,
            MultiTextBoxes = 102,
            OTHER = 103,
            OtherEmbed = 104,
            PhotoAttachments = 105,
            price = 106,
            ProvinceList = 107,
            R = 108,
            Rating = 109,
            Reference = 110,
            ReferenceText = 111,
            Repeat = 112,
            Repeater = 113,
            RepeaterAdd = 114,
            Spreadsheet = 115,
            StudyBreakdown = 116,
            SuburbList = 117,
            SuperHtmlAmdminType = 118,
            SuperHtmlUserType = 119,
            SuperLabel = 120,
            SuperSelectath = 121,
            SuperSelectth = 122,
            Surface = 123,
            SurfaceController = 124,
            Tag = 125,
            Toggle = 126,
            TownList = 127,
            VatAmount = 128,
            VideoEmbed = 129,
            WebMulti = 130
        }

        /// <summary>pal_oSurfaceField.actionType and pal_oSurfaceAction.actionType (1 calculations, 5 item codes, 6 aggregations, 7 other actions).</summary>
        public enum ActionType { Calculation = 1, Code = 5, Aggregation = 6, Sum = 6, OtherActions = 7 }
        public enum Action { Calculate = 1, Aggregate = 6 }
        public enum SurfaceActionSet { EventCalculated = 1, ItemCode = 5, GridAggregation = 6 }
        public enum SurfaceActionType { Calculation = 1, SurfaceItemCode = 5, Aggregate = 6 }
        public enum SurfaceField_Action_Types { Calculation = 1, DocumentNumberGeneration = 5, Aggregation = 6 }
        public enum SurfaceFormAction { Calculation = 1, AutoGenerate = 5, Aggregation = 6 }
        public enum surfaceFieldActionType { generateUniqueID = 5 }

        /// <summary>pal_oSurfaceField.surfaceDateTypeId: 1 a full date, 2 month and year, 3 year only.</summary>
        public enum DateType { Month = 2, MonthYear = 2, FormatMonthYear = 2, Year = 3, FormatYear = 3 }
        public enum DateFieldType { MonthYear = 2 }
        public enum FieldDateType { MonthYear = 2, Year = 3 }
        public enum SurfaceDateType { MY = 2, Year = 3 }

        /// <summary>Field types that are the steps of a wizard (the tabs).</summary>
        public enum SurfaceFieldTypes { wizzard = 1 }

        /// <summary>pal_oSurfaceGridOptions.surfaceGridEditTypeId: 1 the item opens in the form, 2 one row edits in
        /// the grid, 3 the whole grid edits, 4 the first row opens for editing with the parent, 5 rows saved with the parent.</summary>
        public enum SurfaceGridEditType { edit = 1, Module = 1, ChildForm = 1, Modal = 1, tabEdit = 2, RowEditing = 2, RowEdit = 2, gridEdit = 3, WholeGrid = 3, GridEdit = 3, Tag = 4, Populate = 4 }
        public enum GridEditType { DirectFormEdit = 4 }
        public enum surfaceGridTypeEdit { Popup = 4 }
        public enum surfaceGridEditType { other = 5 }

        /// <summary>pal_oNote.moduleId / pal_oAttachment.moduleId (as framework_library.enums.eModule).</summary>
        public enum Module { surface = 1, Surface = 1, surfaceNote = 2 }

        /// <summary>pal_oNote.typeId (noteByUser as framework_library.enums.eNoteType.General).</summary>
        public enum NoteType { noteByUser = 1, SurfaceCreated = 2, SurfaceEdited = 3 }

        /// <summary>pal_oAttachment.typeId (as framework_library.enums.eAttachmentType).</summary>
        public enum AttachmentType { image = 1, attachment = 2 }

        /// <summary>pal_oTemplate.templateTypeId.</summary>
        public enum templateType { Email = 1 }
    }
}
