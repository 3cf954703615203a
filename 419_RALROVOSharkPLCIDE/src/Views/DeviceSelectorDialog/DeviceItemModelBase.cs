using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.DeviceSelectorDialog
{
    /// <summary>
    /// Category path with "\" separators, interned through a static cache so each path maps to one
    /// instance and equal paths compare by reference as well as by value.
    /// </summary>
    internal class DeviceCategory : IEquatable<DeviceCategory>
    {
        /// <summary>
        /// Not synchronised; callers are expected to use it from one thread.
        /// </summary>
        static Dictionary<string, DeviceCategory> m_CategoriesCache = new Dictionary<string, DeviceCategory>();

        private DeviceCategory() { }

        public string Category { get; private set; }

        /// <summary>
        /// -1 marks "not computed". Level equals the separator count, e.g. "A\B\C" gives 2 and a
        /// root "" gives 0.
        /// </summary>
        private int m_Level = -1;
        public int Level
        {
            get
            {
                if (m_Level < 0)
                    m_Level = Category.ToCharArray().Where(ch => ch == '\\').Count();
                return m_Level;
            }
        }

        /// <summary>
        /// Computed lazily and cached. "A\B\C" gives "A\B"; "A" gives the empty root category,
        /// whose own parent is again the root, so walking up has to stop at an empty Category.
        /// </summary>
        public DeviceCategory ParentCategory
        {
            get
            {
                if (m_ParentCategory == null)
                {
                    int sepPosition = Category.LastIndexOf('\\');
                    m_ParentCategory = Create(sepPosition < 0 ? string.Empty : Category.Substring(0, sepPosition));
                }
                return m_ParentCategory;
            }
        }
        private DeviceCategory m_ParentCategory;

        /// <summary>
        /// Last path segment: "A\B\C" gives "C"; a path with no separator is returned whole.
        /// </summary>
        public string ShortName
        {
            get
            {
                if (m_ShortName == null)
                {
                    int sepPosition = Category.LastIndexOf('\\');
                    m_ShortName = sepPosition < 0 ? Category : Category.Substring(sepPosition + 1, Category.Length - sepPosition - 1);
                }
                return m_ShortName;
            }
        }
        private string m_ShortName;

        public override int GetHashCode()
        {
            return Category.GetHashCode();
        }

        /// <summary>
        /// Compares paths ordinally; a null other throws.
        /// </summary>
        public bool Equals(DeviceCategory other)
        {
            return Category.Equals(other.Category);
        }

        public override string ToString()
        {
            return $"DeviceCategory: {Category}";
        }

        /// <summary>
        /// Если в кэше уже есть экземпляр DeviceCategory для указанного пути, то данный экземпляр возвращается, иначе
        /// создаётся новый экземпляр, заполняется и помещается в кэш.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        static DeviceCategory GetOrCreateCategory(string category)
        {
            if (!m_CategoriesCache.ContainsKey(category))
                m_CategoriesCache.Add(category, new DeviceCategory { Category = category });
            return m_CategoriesCache[category];
        }

        public static DeviceCategory Create(string category)
        {
            return GetOrCreateCategory(category ?? string.Empty);
        }

        /// <summary>
        /// Builds the category from the split path of a prototype, dropping the last element and,
        /// when the second to last parses as a CodeVersion, that element too. For
        /// ["A","B","1.0","x"] the result is "A\B"; for ["A","x"] it is "A"; for fewer than two
        /// elements it is the root "".
        /// </summary>
        public static DeviceCategory Create(string[] fullNameArray)
        {
            int length = fullNameArray.Length;
            int lastDir = -1;
            if (length >= 2)
            {
                CodeVersion version;
                lastDir = CodeVersion.TryParse(fullNameArray[length - 2], out version) ? fullNameArray.Length - 3 : fullNameArray.Length - 2;
            }
            StringBuilder sb = new StringBuilder();
            if (lastDir >= 0)
            {
                for (int i = 0; i <= lastDir; i++)
                    if (i == lastDir)
                        sb.Append(fullNameArray[i]);
                    else
                        sb.AppendFormat("{0}\\", fullNameArray[i]);
            }
            // StringBuilder.ToString never returns null, so the empty path is the only fallback
            // here.
            return GetOrCreateCategory(sb.ToString() ?? string.Empty);
        }
    }

    /// <summary>
    /// Базовый класс для объектов, которые являются элементами списка устройств.
    /// </summary>
    public abstract class DeviceItemModelBase : TreeModel
    {
        /// <summary>
        /// Идентификатор прототипа устройства. Если возвращаемое значение равно null, значит это либо рут, либо категория.
        /// </summary>
        public abstract string ID { get; }

        /// <summary>
        /// Наименование прототипа устройства / категории.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Категория в виде разделённой "\" строки.
        /// </summary>
        public abstract string CategoryPath { get; }

        /// <summary>
        /// Статус устройства или категории
        /// </summary>
        public abstract LibraryElementStatus Status { get; }

        /// <summary>
        /// Если элемент устройство, это версия устройства.
        /// </summary>
        public abstract string DeviceVersion { get; }

        /// <summary>
        /// Если это устройство, то возвращает версию формата прототипа.
        /// </summary>
        public abstract CodeVersion PrototypeVersion { get; }

        /// <summary>
        /// Является ли элемент заглушкой. Класс должен реализовывать это свойство сам.
        /// Но для устройств всегда возвращает false, а для декораторов всегда true.
        /// </summary>
        public virtual bool IsDummy { get { return true; } }

        /// <summary>
        /// Если элемент является категорией и содержит в ChildList прототипы устройств, этот признак
        /// указывает, что в иерархии был достигнут уровень прототипов.
        /// </summary>
        public virtual bool CanBeExpanded { get { return true; } }

        /// <summary>
        /// Если элемент устройство, в свойстве лежит Item с прототипом.
        /// </summary>
        public virtual object WrappedItem { get { return null; } }
    }

    /// <summary>
    /// Представляет категорию прототипов устройств.
    /// </summary>
    public class DeviceCategoryModel : DeviceItemModelBase
    {
        private string m_Name;
        private string m_CategoryPath;
        /// <summary>
        /// The name and path are stored as given; nothing checks that the name is the last segment
        /// of the path.
        /// </summary>
        public DeviceCategoryModel(string categoryName, string categoryPath)
        {
            m_Name = categoryName;
            m_CategoryPath = categoryPath;
        }

        public override string ID
        {
            get { return null; }
        }

        public override string Name
        {
            get { return m_Name; }
        }

        public override string CategoryPath
        {
            get { return m_CategoryPath; }
        }

        /// <summary>
        /// Categories always report Release, whatever the status of the devices inside them.
        /// </summary>
        public override LibraryElementStatus Status
        {
            get { return LibraryElementStatus.Release; }
        }

        public override string DeviceVersion
        {
            get { return null; }
        }

        public override CodeVersion PrototypeVersion
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Оболочка для прототипа устройства составного типа (в виде папки с имеющим тем же именем файлом,
    /// в котором лежат данные о прототипе.
    /// </summary>
    public class DeviceCompoundModel : DeviceItemModelBase
    {
        /// <summary>
        /// Every property is read from the prototype on each access and nothing is cached, so
        /// values follow later changes to the prototype.
        /// </summary>
        CompoundDevicePrototype m_Prototype;
        public DeviceCompoundModel(CompoundDevicePrototype prototype)
        {
            m_Prototype = prototype;
        }

        public override string ID
        {
            get { return DevicePrototypeProperties.ModelIdProperty.Get(m_Prototype); }
        }

        public override string Name
        {
            get { return DevicePrototypeProperties.ModelDisplayNameProperty.Get(m_Prototype); }
        }

        public override string CategoryPath
        {
            get { return DevicePrototypeProperties.CategoryPathProperty.Get(m_Prototype); }
        }

        public override LibraryElementStatus Status
        {
            get { return DevicePrototypeProperties.StatusProperty.Get(m_Prototype); }
        }

        public override string DeviceVersion
        {
            get { return DevicePrototypeProperties.VersionIdProperty.Get(m_Prototype); }
        }

        public override CodeVersion PrototypeVersion
        {
            get { return DevicePrototypeProperties.PrototypeVersionIdProperty.Get(m_Prototype); }
        }

        public override object WrappedItem
        {
            get { return m_Prototype; }
        }

        public override bool IsDummy
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Оболочка для прототипа устройства простого типа (прототип находится в файле <guid>.dev.zip).
    /// </summary>
    public class DeviceItemModel : DeviceItemModelBase
    {
        /// <summary>
        /// Simple prototypes are leaves: CanBeExpanded is false, unlike categories and compound
        /// prototypes.
        /// </summary>
        Item m_Device;
        public DeviceItemModel(Item device)
        {
            m_Device = device;
        }

        public override string ID
        {
            get { return DevicePrototypeProperties.ModelIdProperty.Get(m_Device); }
        }

        public override string Name
        {
            get { return DevicePrototypeProperties.ModelDisplayNameProperty.Get(m_Device); }
        }

        public override string CategoryPath
        {
            get { return DevicePrototypeProperties.CategoryPathProperty.Get(m_Device); }
        }

        public override LibraryElementStatus Status
        {
            get { return DevicePrototypeProperties.StatusProperty.Get(m_Device); }
        }

        public override string DeviceVersion
        {
            get { return DevicePrototypeProperties.VersionIdProperty.Get(m_Device); }
        }

        public override CodeVersion PrototypeVersion
        {
            get { return DevicePrototypeProperties.PrototypeVersionIdProperty.Get(m_Device); }
        }

        public override bool CanBeExpanded
        {
            get { return false; }
        }

        public override object WrappedItem
        {
            get { return m_Device; }
        }

        public override bool IsDummy
        {
            get { return false; }
        }

        /// <summary>
        /// A version that IsNone gives an empty string; otherwise only Major and Minor appear, e.g.
        /// 2.5.1 becomes "2.5".
        /// </summary>
        private string GetPrototypeVersionString(CodeVersion cv)
        {
            if (!cv.IsNone)
                return SH.Format("{0}.{1}", cv.Major, cv.Minor);
            return string.Empty;
        }
    }
}
