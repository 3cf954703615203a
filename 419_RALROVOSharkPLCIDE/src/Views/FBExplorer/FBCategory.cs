/*
 * Turns function-block name paths and library metadata into shared category objects. Path segments
 * are separated by backslashes, and the empty path is the root category. Every instance comes from
 * a static cache keyed by the path string, so each distinct path has exactly one object. Level,
 * parent and short name are all worked out lazily from the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.FBExplorer
{
  public class FBCategory : IEquatable<FBCategory>
  {
     /// <summary>
     /// Backs both Create overloads, so navigating ParentCategory from different children reaches
     /// the same parent instance.
     /// </summary>
     private static Dictionary<string, FBCategory> m_CategoriesCache = new Dictionary<string, FBCategory>();

    private FBCategory() { }

    public string Category { get; private set; }

    public int Level
    {
      get
      {
        if (m_Level < 0)
        {
          // Counts separators: "A\B\C" has level 2 and the root "" has level 0; a negative m_Level
          // means not yet computed.
          m_Level = Category.ToCharArray().Where(ch => ch == '\\').Count();
        }

        return m_Level;
      }
    }


    private int m_Level = -1;

    private FBCategory m_ParentCategory;
    public FBCategory ParentCategory
    {
      get
      {
        if (m_ParentCategory == null)
        {
          int lastIndexOfCat = Category.LastIndexOf('\\');

          // "A\B\C" gives parent "A\B" and "A" gives the root "". The root's parent is the root
          // itself, because "" maps back to the same cached instance.
          m_ParentCategory = Create(lastIndexOfCat < 0 ? string.Empty : Category.Substring(0, lastIndexOfCat));
        }

        return m_ParentCategory;
      }
    }

    private string m_ShortName;
    public string ShortName
    {
      get
      {
        if (m_ShortName == null)
        {
          int lastIndexOfCat = Category.LastIndexOf('\\');
          // Takes the text after the last separator, so "A\B\C" gives "C"; a path without
          // separators is its own short name.
          m_ShortName = lastIndexOfCat < 0 ? Category : Category.Substring(lastIndexOfCat + 1, Category.Length - lastIndexOfCat - 1);
        }

        return m_ShortName;
      }
    }


    public override int GetHashCode()
    {
      return this.Category.GetHashCode();
    }

    public bool Equals(FBCategory other)
    {
      // Equality and hashing use only the path string, which is also the cache key.
      return this.Category.Equals(other.Category);
    }

    public override string ToString()
    {
      return "FBCategory: " + this.Category;
    }

    private static FBCategory GetOrCreateCategory(string category)
    {
      if (!m_CategoriesCache.ContainsKey(category))
      {
        m_CategoriesCache.Add(category, new FBCategory() { Category = category });
      }

      return m_CategoriesCache[category];
    }

    public static FBCategory Create(string category)
    {
      return GetOrCreateCategory(category ?? string.Empty);
      }

    public static FBCategory Create(string[] fullNameArray)
    {
      CodeVersion version;      
      int count = fullNameArray.Length;

      int btwCatEnd = -1;
      /// default value, means no named category and FB in the root category
      if (count >= 2)
      {
        // The last element is always left out, and the one before it is skipped too if it parses
        // as a CodeVersion. Both [A, B, FB] and [A, B, v, FB] (v a version) give "A\B". Fewer than
        // two elements, or [v, FB], leave the index negative and give the root.
        btwCatEnd = CodeVersion.TryParse(fullNameArray[count - 2], out version) ? fullNameArray.Length - 3 : fullNameArray.Length - 2;
      }

      System.Text.StringBuilder categoryBuilder = new StringBuilder();

      if (btwCatEnd >= 0)
      {
        for (int i = 0; i <= btwCatEnd; i++)
        {
          if (i == btwCatEnd)
          {
            categoryBuilder.Append(fullNameArray[i]);
          }
          else
          {
            categoryBuilder.AppendFormat("{0}\\", fullNameArray[i]);
          }
        }
      }

      return GetOrCreateCategory(categoryBuilder.ToString() ?? string.Empty);
    }
  }

  public static class FBCategoryExtensions
  {
    public static FBCategory GetCategory(this LibraryElementReference libraryElementReference)
    {
      string category = null;

      var libRef = libraryElementReference.GetModuleScopedRef();

      var metaData = libRef.GetMetadata();

      if (metaData!=null)
      {
        // A metadata path takes precedence even when it is empty; only missing metadata or a null
        // path falls back to the name segments.
        category = Definitions.LibraryModel.MetadataProperties.CategoryPath.Get(metaData);
      }

      if (category != null)
      {
        return FBCategory.Create(category);
      }
      else
      {
        return FBCategory.Create(libraryElementReference.FullNameArray);
      }
    }
  }
}
