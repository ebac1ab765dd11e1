using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Класс-обертка. Данные об ошибках
    /// </summary>
    public class ShareErrorsResult
    {
        /// <summary>
        /// Идентификатор задачи
        /// </summary>
        public int ID;

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ShareErrorsResult()
        {
            // An ID of -1 marks a result that is not tied to any task.
            ID = -1;
            ErrorMessage = null;
        }

        /// <summary>
        /// Конструктор
        /// Принимает идентификатор задачи и сообщение об ошибке
        /// </summary>
        /// <param name="id">Идентификатор задачи</param>
        /// <param name="errorMessage">Сообщение об ошибке</param>
        public ShareErrorsResult(int id, string errorMessage)
        {
            ID = id;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Класс-обертка для комбобоксов. Типы операции
    /// </summary>
    public class ShareTypeComboboxElement
    {
        /// <summary>
        /// Тип операции
        /// </summary>
        public OperationTypes Type;

        /// <summary>
        /// Заголовок операции
        /// </summary>
        public string Header;

        /// <summary>
        /// Конструктор
        /// Принимает тип и заголовок типа операции
        /// </summary>
        /// <param name="type">Тип операции</param>
        /// <param name="header">Заголовок типа операции</param>
        public ShareTypeComboboxElement(OperationTypes type, string header)
        {
            Type = type;
            Header = header;
        }

        /// <summary>
        /// Вернуть строку с типом операции
        /// В данном случае это заголовок типа операции
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The combo box displays the ToString result, so the header text is what the user
            // sees.
            return Header;
        }
    }

    /// <summary>
    /// Класс-обертка для комбобоксов. Типы кавычек
    /// </summary>
    public class QuoteTypeComboboxElement
    {
        /// <summary>
        /// Тип кавычек
        /// </summary>
        public QuoteTypes Type;

        /// <summary>
        /// Заголовок типа кавычек
        /// </summary>
        public string Header;

        /// <summary>
        /// Символ кавычек
        /// </summary>
        public string Quote;

        /// <summary>
        /// Конструктор
        /// Принимает тип кавычек и заголовок типа кавычек
        /// </summary>
        /// <param name="type">Тип кавычек</param>
        /// <param name="header">Заголовок типа кавычек</param>
        public QuoteTypeComboboxElement(QuoteTypes type, string header)
        {
            // Quote stays null with this constructor. Code that reads Quote must allow for that.
            Type = type;
            Header = header;
        }

        /// <summary>
        /// Конструктор
        /// Принимает тип кавычек, заголовок типа кавычек и символ кавычек
        /// </summary>
        /// <param name="type"></param>
        /// <param name="header"></param>
        /// <param name="quote"></param>
        public QuoteTypeComboboxElement(QuoteTypes type, string header, string quote)
        {
            Type = type;
            Header = header;
            Quote = quote;
        }

        /// <summary>
        /// Вернуть строку с типом кавычек
        /// В данном случае это заголовок типа кавычек
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Header;
        }
    }

    /// <summary>
    /// Класс-обертка для комбобоксов. Типы разделителей ячеек
    /// </summary>
    public class FieldSeparatorComboboxElement
    {
        /// <summary>
        /// Тип разделителя ячеек
        /// </summary>
        public FieldSeparators Type;

        /// <summary>
        /// Заголовок разделителя ячеек
        /// </summary>
        public string Header;

        /// <summary>
        /// Разделитель ячеек
        /// </summary>
        public string Separator;

        /// <summary>
        /// Конструктор
        /// Принимает тип разделителя ячеек и заголовок разделителя ячеек
        /// </summary>
        /// <param name="type">Тип разделителя ячеек</param>
        /// <param name="header">Заголовок разделителя ячеек</param>
        public FieldSeparatorComboboxElement(FieldSeparators type, string header)
        {
            // Separator stays null with this constructor.
            Type = type;
            Header = header;
        }
        
        /// <summary>
        /// Конструктор
        /// Принимает тип разделителя ячеек и заголовок разделителя ячеек и разделитель ячеек
        /// </summary>
        /// <param name="type">Тип разделителя ячеек</param>
        /// <param name="header">Заголовок разделителя ячеек</param>
        /// <param name="separator">Разделитель ячеек</param>
        public FieldSeparatorComboboxElement(FieldSeparators type, string header, string separator)
        {
            Type = type;
            Header = header;
            Separator = separator;
        }

        /// <summary>
        /// Вернуть строку с типом разделителя ячеек
        /// В данном случае это заголовок разделителя ячеек
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Header;
        }
    }

    /// <summary>
    /// Класс-обертка для кастомного объекта SP_ListItemWithId с классом объекта списка в качестве параметра метода
    /// В данном случае параметром является ListItem из Microsoft.SharePoint.Client
    /// </summary>
    public class SP_CCListItemWithId
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int ID;

        /// <summary>
        /// Объект списка
        /// </summary>
        public ListItem Item;

        /// <summary>
        /// Конструктор
        /// Принимает объект списка и идентификатор
        /// </summary>
        /// <param name="item">Объект списка</param>
        /// <param name="id">Идентификатор</param>
        public SP_CCListItemWithId(ListItem item, int id)
        {
            ID = id;
            Item = item;
        }
    }

    /// <summary>
    /// Класс объекта прикрепленного файла
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Сам файл
        /// </summary>
        public byte[] File;

        /// <summary>
        /// Имя прикрепленного файла
        /// </summary>
        public string Name;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Attachment()
        {
        }

        /// <summary>
        /// Конструктор
        /// Принимает файл и его имя
        /// </summary>
        /// <param name="_File">Сам файл</param>
        /// <param name="_Name">Имя прикрепленного файла</param>
        public Attachment(byte[] _File, string _Name)
        {
            File = _File;
            Name = _Name;
        }
    }

    /// <summary>
    /// Класс ячейки в строке
    /// </summary>
    public class StringFieldItem
    {
        /// <summary>
        /// Заголовок колонки в таблице Excel (для сообщений об ошибках)
        /// </summary>
        public string Title;

        /// <summary>
        /// Внутреннее наименование колонки списка SP
        /// </summary>
        public string FieldInternalName;

        /// <summary>
        /// This raw string is kept separate from Item, which holds the value as an object. Each
        /// constructor sets only one of the two.
        /// </summary>
        public string FieldItem;

        /// <summary>
        /// Объект ячейки
        /// </summary>
        public object Item;

        /// <summary>
        /// Обязательность ячейки
        /// </summary>
        public bool Required;

        /// <summary>
        /// Тип ячейки
        /// </summary>
        public SPFieldType FieldType;

        /// <summary>
        /// Код региональных настроек для типа currency - денежный
        /// </summary>
        public int CurrencyLocaleId = -1;

        /// <summary>
        /// Список прикрепленных файлов к ячейке
        /// </summary>
        public List<Attachment> Attachments = new List<Attachment>();

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public StringFieldItem()
        {
        }

        /// <summary>
        /// Конструктор
        /// Принимает заголовок колонки в таблице Excel и внутреннее наименование колонки списка SP
        /// </summary>
        /// <param name="title">Заголовок колонки в таблице Excel</param>
        /// <param name="fieldInternalName">Внутреннее наименование колонки списка SP</param>
        public StringFieldItem(string title, string fieldInternalName)
        {
            Title = title;
            FieldInternalName = fieldInternalName;
        }

        /// <summary>
        /// Конструктор
        /// Принимает заголовок колонки в таблице Excel, внутреннее наименование колонки списка SP, FieldItem и обязательность
        /// </summary>
        /// <param name="title">Заголовок колонки в таблице Excel</param>
        /// <param name="fieldInternalName">Внутреннее наименование колонки списка SP</param>
        /// <param name="required">Обязательность</param>
        /// <param name="fieldItem">FieldItem</param>
        public StringFieldItem(string title, string fieldInternalName, bool required, string fieldItem)
        {
            Title = title;
            FieldInternalName = fieldInternalName;
            FieldItem = fieldItem;
            Required = required;
        }

        /// <summary>
        /// Конструктор
        /// Принимает заголовок колонки в таблице Excel, внутреннее наименование колонки списка SP, FieldItem, тип ячейки и обязательность
        /// </summary>
        /// <param name="title">Заголовок колонки в таблице Excel</param>
        /// <param name="fieldInternalName">Внутреннее наименование колонки списка SP</param>
        /// <param name="fieldItem">FieldItem</param>
        /// <param name="fieldType">Тип ячейки</param>
        /// <param name="required">Обязательность</param>
        public StringFieldItem(string title, string fieldInternalName, string fieldItem, SPFieldType fieldType, bool required)
        {
            Title = title;
            FieldInternalName = fieldInternalName;
            FieldItem = fieldItem;
            FieldType = fieldType;
            Required = required;
        }

        /// <summary>
        /// Конструктор
        /// Принимает внутреннее наименование колонки списка SP, FieldItem и тип ячейки
        /// </summary>
        /// <param name="fieldInternalName">Внутреннее наименование колонки списка SP</param>
        /// <param name="fieldItem">FieldItem</param>
        /// <param name="fieldType">Тип ячейки</param>
        public StringFieldItem(string fieldInternalName, string fieldItem, SPFieldType fieldType)
        {
            FieldInternalName = fieldInternalName;
            FieldItem = fieldItem;
            // This constructor leaves Title null and Required false.
            FieldType = fieldType;
        }

        /// <summary>
        /// Конструктор
        /// Принимает внутреннее наименование колонки списка SP, объект ячейки и тип ячейки объекта
        /// </summary>
        /// <param name="fieldInternalName">Внутреннее наименование колонки списка SP</param>
        /// <param name="item">Объект ячейки</param>
        /// <param name="fieldType">Тип ячейки объекта</param>
        public StringFieldItem(string fieldInternalName, object item, SPFieldType fieldType)
        {
            FieldInternalName = fieldInternalName;
            Item = item;
            FieldType = fieldType;
        }
    }

    /// <summary>
    /// Класс данных строки списка
    /// </summary>
    public class ListItemData
    {
        /// <summary>
        /// Данные ячеек строки
        /// </summary>
        public List<StringFieldItem> ItemFieldsData;

        /// <summary>
        /// Является ли это обсуждением
        /// </summary>
        public bool isReply;

        /// <summary>
        /// Идентификатор обсуждения, к которому относится ItemFieldsData
        /// </summary>
        public int ItemFieldsDataRelativeParentItemId;

        /// <summary>
        /// Конструктор
        /// Принимает данные строки списка и является ли это обсуждением
        /// </summary>
        /// <param name="_ItemData">Данные строки списка</param>
        /// <param name="_isReply">Является ли это обсуждением</param>
        public ListItemData(List<StringFieldItem> _ItemData, bool _isReply)
        {
            ItemFieldsData = _ItemData;
            isReply = _isReply;
        }

        /// <summary>
        /// Конструктор
        /// Принимает данные строки списка и является ли это обсуждением
        /// </summary>
        /// <param name="_ItemData">Данные строки списка</param>
        /// <param name="_isReply">Является ли это обсуждением</param>
        /// <param name="_ItemFieldsDataRelativeParentItemId">Идентификатор обсуждения, к которому относится ItemFieldsData</param>
        public ListItemData(List<StringFieldItem> _ItemData, bool _isReply, int _ItemFieldsDataRelativeParentItemId)
        {
            ItemFieldsData = _ItemData;
            isReply = _isReply;
            // The two-argument constructor leaves this ID at 0.
            ItemFieldsDataRelativeParentItemId = _ItemFieldsDataRelativeParentItemId;
        }
    }

    /// <summary>
    /// Класс простых данных Field (колонки списка)
    /// </summary>
    public class FieldSettings
    {
        /// <summary>
        /// Внутреннее наименование колонки
        /// </summary>
        public string InternalName;

        /// <summary>
        /// Тип данных колонки
        /// </summary>
        public SPFieldType DataType;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public FieldSettings()
        {
            // Error as the type marks settings that have not been filled from a field.
            InternalName = "";
            DataType = SPFieldType.Error;
        }

        /// <summary>
        /// Конструктор
        /// Принимает XElement, из которого получает данные колонки
        /// </summary>
        /// <param name="FieldSettingsData">XElement, из которого получает данные колонки</param>
        public FieldSettings(XElement FieldSettingsData)
        {
            // The "InternalName" and "Type" attributes must be present. The Type text must exactly
            // match an SPFieldType member name (case-sensitive), or Enum.Parse throws.
            InternalName = FieldSettingsData.Attribute("InternalName").Value;
            DataType = (SPFieldType) System.Enum.Parse(typeof (SPFieldType), FieldSettingsData.Attribute("Type").Value);
        }

        /// <summary>
        /// Конструктор
        /// Принимает SPField, из которого получает данные колонки
        /// </summary>
        /// <param name="Field">SPField, из которого получает данные колонки</param>
        public FieldSettings(SPField Field)
        {
            InternalName = Field.InternalName;
            DataType = Field.Type;
        }
    }

    /// <summary>
    /// Класс данных о правах пользователей
    /// </summary>
    [System.Serializable]
    public class Permission
    {
        /// <summary>
        /// Имя члена
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string MemberName;

        /// <summary>
        /// Типы прав устанавливаемых на элемент
        /// </summary>
        [System.Xml.Serialization.XmlArray("RoleDefinitionBindingsTypes")]
        [System.Xml.Serialization.XmlArrayItem("RoleDefinitionBindingsType")]
        public List<SPRoleType> RoleDefinitionBindingsTypes;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Permission()
        {
        }
    }

    /// <summary>
    /// Класс имени файла
    /// </summary>
    public class ExtendedFile
    {
        /// <summary>
        /// Полное имя файла
        /// </summary>
        public string FileName;

        /// <summary>
        /// Имя файла без расширения
        /// </summary>
        public string FileNameWithoutExtension;

        /// <summary>
        /// Базовое имя файла
        /// </summary>
        public string BaseFileName;

        /// <summary>
        /// Полный путь к файлу
        /// </summary>
        public string FullFileName;

        /// <summary>
        /// XElement промежуточного списка
        /// </summary>
        public XElement FileXElement;

        /// <summary>
        /// Indextable items
        /// </summary>
        public int AppendedID;

        /// <summary>
        /// Объект Microsoft.SharePoint.Client.File
        /// </summary>
        public File File;

        /// <summary>
        /// Самый большой?
        /// </summary>
        private bool isBiggest;

        /// <summary>
        /// Самый большой элемент
        /// </summary>
        public static ExtendedFile BiggestElement
        {
            // Each call returns a new sentinel that compares greater than every real file and
            // equal to any other sentinel. Only the private constructor can set isBiggest.
            get { return new ExtendedFile {isBiggest = true}; }
        }

        /// <summary>
        /// Конструктор (исключительно для создания самого большого элемента
        /// </summary>
        private ExtendedFile()
        {
            // AppendedID is -1 here as well, but the operators check isBiggest before they look at
            // any name field.
            FullFileName = null;
            FileName = null;
            FileNameWithoutExtension = null;
            AppendedID = -1;
            BaseFileName = null;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_FullFileName">Путь к файлу</param>
        public ExtendedFile(string _FullFileName)
        {
            FullFileName = _FullFileName;
            FileName = Path.GetFileName(FullFileName);
            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(FullFileName);
            // A name ending in ")" with a "(" after its first character is read as a numbered
            // duplicate. For "report(3).docx" the stem is "report(3)", the last "(" is at 6, and
            // the substring starts at 7 with length 9 - 6 - 2 = 1, giving "3". AppendedID becomes
            // 3 and BaseFileName becomes "report". Any space before "(" stays in BaseFileName, so
            // "report (3)" yields "report ". A stem like "(3)" has "(" at index 0 and is not
            // treated as numbered.
            if ((FileNameWithoutExtension[FileNameWithoutExtension.Length - 1] == ')') && FileNameWithoutExtension.LastIndexOf('(') > 0)
            {
                int IndexTableItem;
                // Text between the brackets that is not an integer, such as "report(a)", leaves
                // the whole stem as the base name and AppendedID at -1.
                if (int.TryParse(
                        FileNameWithoutExtension.Substring(FileNameWithoutExtension.LastIndexOf('(') + 1,
                                                           FileNameWithoutExtension.Length -
                                                           FileNameWithoutExtension.LastIndexOf('(') - 2), out IndexTableItem))
                {
                    AppendedID = IndexTableItem;
                    BaseFileName = FileNameWithoutExtension.Remove(FileNameWithoutExtension.LastIndexOf('('));
                }
                else
                {
                    AppendedID = -1;
                    BaseFileName = FileNameWithoutExtension;
                }
            }
            else
            {
                // AppendedID -1 marks a name with no numeric suffix. The comparison operators rely
                // on this value.
                AppendedID = -1;
                BaseFileName = FileNameWithoutExtension;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_FileXElement">XElement</param>
        public ExtendedFile(XElement _FileXElement)
        {
            FileXElement = _FileXElement;
            // The path is read from the "Servise_Field" child element. A missing element makes
            // this line throw. The parsing that follows is the same as in the path-based
            // constructor.
            FullFileName = FileXElement.Element("Servise_Field").Value;
            FileName = Path.GetFileName(FullFileName);
            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(FullFileName);
            if ((FileNameWithoutExtension[FileNameWithoutExtension.Length - 1] == ')') && FileNameWithoutExtension.LastIndexOf('(') > 0)
            {
                int IndexTableItem;
                if (int.TryParse(
                    FileNameWithoutExtension.Substring(FileNameWithoutExtension.LastIndexOf('(') + 1,
                                                       FileNameWithoutExtension.Length -
                                                       FileNameWithoutExtension.LastIndexOf('(') - 2), out IndexTableItem))
                {
                    AppendedID = IndexTableItem;
                    BaseFileName = FileNameWithoutExtension.Remove(FileNameWithoutExtension.LastIndexOf('('));
                }
                else
                {
                    AppendedID = -1;
                    BaseFileName = FileNameWithoutExtension;
                }
            }
            else
            {
                AppendedID = -1;
                BaseFileName = FileNameWithoutExtension;
            }
        }

        /// <summary>
        /// Сравнение двух объектов ExtendedFile
        /// Если same, то true иначе false
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equals and GetHashCode keep reference identity, while == and != compare FileName.
            // Hash-based collections therefore treat two instances with the same name as different
            // keys.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Оператор сравнеия одного имени файла с другим (больше)
        /// </summary>
        /// <param name="fileName1">Первый файл</param>
        /// <param name="fileName2">Второй файл</param>
        /// <returns>true or false</returns>
        public static bool operator >(ExtendedFile fileName1, ExtendedFile fileName2)
        {
            // Null ranks below everything. A non-null value is greater than null, and null is
            // never greater than anything.
            if (fileName1 == null || fileName2 == null)
            {
                if (fileName1 != null)
                    return true;
                else
                    return false;
            }
            // The sentinel is greater than every non-sentinel. Two sentinels are not greater than
            // each other.
            if (fileName1.isBiggest || fileName2.isBiggest)
            {
                if (!fileName2.isBiggest)
                    return true;
                return false;
            }
            // With the same base name and number, the full file name decides: "a.doc" < "a.txt".
            if (fileName1.BaseFileName == fileName2.BaseFileName && fileName1.AppendedID == fileName2.AppendedID)
                return fileName1.FileName.CompareTo(fileName2.FileName) > 0;
            // When neither name is numbered, only the base names decide, using culture-sensitive
            // string comparison.
            if (fileName1.AppendedID == -1 && fileName2.AppendedID == -1)
                return fileName1.BaseFileName.CompareTo(fileName2.BaseFileName) > 0;
            // With the same base, the plain name comes first and numbered copies follow in numeric
            // order: "a" < "a(2)" < "a(10)". A numeric order is used because a text order would
            // put "a(10)" before "a(2)".
            if (fileName1.BaseFileName == fileName2.BaseFileName)
            {
                if (fileName1.AppendedID == -1)
                    return false;
                if (fileName2.AppendedID == -1)
                    return true;
                return fileName1.AppendedID > fileName2.AppendedID;
            }
            // A numbered name with a different base is ordered by base alone, so its number does
            // not matter.
            return fileName1.BaseFileName.CompareTo(fileName2.BaseFileName) > 0;
        }

        /// <summary>
        /// Оператор сравнеия одного имени файла с другим (меньше)
        /// </summary>
        /// <param name="fileName1">Первый файл</param>
        /// <param name="fileName2">Второй файл</param>
        /// <returns>true or false</returns>
        public static bool operator <(ExtendedFile fileName1, ExtendedFile fileName2)
        {
            // Mirrors operator >, with null ranking lowest and the sentinel highest.
            if (fileName1 == null || fileName2 == null)
            {
                if (fileName1 != null)
                    return false;
                else
                    return true;
            }
            if (fileName1.isBiggest || fileName2.isBiggest)
            {
                if (fileName1.isBiggest)
                    return false;
                return true;
            }
            if (fileName1.BaseFileName == fileName2.BaseFileName && fileName1.AppendedID == fileName2.AppendedID)
                return fileName1.FileName.CompareTo(fileName2.FileName) < 0;
            if (fileName1.AppendedID == -1 && fileName2.AppendedID == -1)
                return fileName1.BaseFileName.CompareTo(fileName2.BaseFileName) < 0;
            // With the same base, the unnumbered name is the smaller one. Otherwise the numbers
            // are compared as integers.
            if (fileName1.BaseFileName == fileName2.BaseFileName)
            {
                if (fileName1.AppendedID == -1)
                    return true;
                if (fileName2.AppendedID == -1)
                    return false;
                return fileName1.AppendedID < fileName2.AppendedID;
            }
            return fileName1.BaseFileName.CompareTo(fileName2.BaseFileName) < 0;
        }

        /// <summary>
        /// Оператор сравнеия одного имени файла с другим (эквивалентность)
        /// </summary>
        /// <param name="fileName1">Первый файл</param>
        /// <param name="fileName2">Второй файл</param>
        /// <returns>true or false</returns>
        public static bool operator ==(ExtendedFile fileName1, ExtendedFile fileName2)
        {
            // The casts to object prevent this operator from calling itself when it checks for
            // null.
            if ((object)fileName1 == null)
            {
                if ((object)fileName2 == null)
                    return true;
                return false;
            }
            if ((object)fileName2 == null)
                return false;
            if (fileName1.isBiggest || fileName2.isBiggest)
            {
                if (fileName1.isBiggest && fileName2.isBiggest)
                    return true;
                return false;
            }
            // Equality uses the full file name including the extension, not the base name or the
            // number.
            return (fileName1.FileName == fileName2.FileName);
        }

        /// <summary>
        /// Оператор сравнеия одного имени файла с другим (не эквивалентность)
        /// </summary>
        /// <param name="fileName1">Первый файл</param>
        /// <param name="fileName2">Второй файл</param>
        /// <returns>true or false</returns>
        public static bool operator !=(ExtendedFile fileName1, ExtendedFile fileName2)
        {
            if ((object)fileName1 == null)
            {
                if ((object)fileName2 == null)
                    return false;
                return true;
            }
            if ((object)fileName2 == null)
                return true;
            if (fileName1.isBiggest || fileName2.isBiggest)
            {
                if (fileName1.isBiggest && fileName2.isBiggest)
                    return false;
                return true;
            }
            return (fileName1.FileName != fileName2.FileName);
        }

        /// <summary>
        /// Метод сравнения имен файлов. Применяется для сортировки имен файлов от меньшего к большему
        /// </summary>
        /// <param name="fileName1">Первое имя файла</param>
        /// <param name="fileName2">Второе имя файла</param>
        /// <returns>-1, 0, 1</returns>
        public static int FromLessToGreatestCompare(ExtendedFile fileName1, ExtendedFile fileName2)
        {
            // Null sorts first. After that, > and == decide the order, and names that neither
            // separates are ordered by FileName. This gives ascending order with the sentinel last.
            if (fileName1 == null)
            {
                if (fileName2 == null)
                    return 0;
                return -1;
            }
            if (fileName2 == null)
                return 1;
            if (fileName1 > fileName2)
                return 1;
            // Zero is returned only when the FileName values match, or when both values are
            // sentinels.
            if (fileName1 == fileName2)
                return 0;
            if (fileName2 > fileName1)
                return -1;
            return System.Math.Sign(string.CompareOrdinal(fileName1.FileName, fileName2.FileName));
        }
    }

    public class Errors
    {
        /// <summary>
        /// Количество ошибок
        /// </summary>
        public List<int> ErrorsCount;

        /// <summary>
        /// Разметили ли код для записи
        /// </summary>
        public List<bool> IsErrorsLogsDisabled;

        /// <summary>
        /// Сообщение об ошибки
        /// </summary>
        public List<string> ErrorsMessages;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="errorsCount">Количество ошибок</param>
        /// <param name="isErrorsLogsDisabled">Разметили ли код для записи</param>
        /// <param name="errorsMessages">Сообщение об ошибки</param>
        public Errors(List<int> errorsCount, List<bool> isErrorsLogsDisabled, List<string> errorsMessages)
        {
            // A null argument is replaced by an empty list, so callers never see null lists. The
            // three lists are stored as given and are not checked to be the same length.
            ErrorsCount = errorsCount == null ? new List<int>() : errorsCount;
            IsErrorsLogsDisabled = isErrorsLogsDisabled == null ? new List<bool>() : isErrorsLogsDisabled;
            ErrorsMessages = errorsMessages == null ? new List<string>() : errorsMessages;
        }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Errors()
        {
            // Each list starts empty rather than null.
            ErrorsCount = new List<int>();
            IsErrorsLogsDisabled = new List<bool>();
            ErrorsMessages = new List<string>();
        }
    }

    /// <summary>
    /// Кастомный класс списка
    /// </summary>
    public class SPListCustomClass
    {
        /// <summary>
        /// Заголовок списка
        /// </summary>
        public string Title;

        /// <summary>
        /// Тип операции со списком
        /// </summary>
        public OperationTypes Type;

        /// <summary>
        /// Тип списка
        /// </summary>
        public SPListTemplateType Template;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SPListCustomClass()
        {
        }
        
        /// <summary>
        /// Конструктор
        /// Принимает имя списка и тип операции со списком
        /// </summary>
        /// <param name="title">Имя списка</param>
        /// <param name="type">Тип операции со списком</param>
        public SPListCustomClass(string title, OperationTypes type, SPListTemplateType template)
        {
            Title = title;
            Type = type;
            Template = template;
        }

        /// <summary>
        /// Вернуть строку из Title
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // The list title is used as the text shown for this entry.
            return Title;
        }
    }
}
