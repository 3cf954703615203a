using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser
{
  /// <summary>
  /// Represents a program parts section (Function/Array/Structure) of the image.
  /// </summary>
  public abstract class ProgramPartSection : Section
  {
    private ProgramPartSection m_ParentSection;
    private List<ProgramPartSection> m_Children;
    private string m_Name;
    private IIdentifier m_NameIdentifier;

    /// <summary>
    /// Metadata follows the namespace UID when that UID is present, and the type UID follows
    /// metadata in the same way.
    /// </summary>
    internal override int MetadataOffset => NamespaceUidOffset + (IsNamespaceUIDPresent ? 4 : 0);
    internal override int TypeUidOffset => MetadataOffset + (IsMetadataPresent ? 4 : 0);
    /// <summary>
    /// Bit 18 of the magic token marks the metadata dword, and bit 4 marks the type UID.
    /// </summary>
    internal override bool IsMetadataPresent => (MagicToken & (1U << 18)) != 0;
    internal override bool IsTypeUidPresent => (MagicToken & 0x10) != 0;

    /// <summary>
    /// Gets the bare list of child sections.
    /// </summary>
    protected IList<ProgramPartSection> ChildSectionsWR => m_Children;

    /// <summary>
    /// Gets the list of namespaced child sections.
    /// </summary>
    public IReadOnlyList<ProgramPartSection> ChildSections => m_Children;

    /// <summary>
    /// Gets the parent section.
    /// </summary>
    public virtual ProgramPartSection ParentSection
    {
      get => m_ParentSection;
      protected set => m_ParentSection = value;
    }

    /// <summary>
    /// Gets the name of this section, if it exists.
    /// </summary>
    public virtual string Name
    {
      get => m_Name;
      protected set
      {
        m_Name = value;
        // This clears the cached identifier so NameIdentifier rebuilds it from the new name.
        m_NameIdentifier = null;
      }
    }

    public virtual IIdentifier NameIdentifier => m_NameIdentifier ?? (m_NameIdentifier = CasePreservingIdentifier.Create(m_Name));

    /// <summary>
    /// Gets the meta flags for this section.
    /// </summary>
    public Metadata Metadata { get; internal set; }



    internal ProgramPartSection()
    {
      m_Children = new List<ProgramPartSection>();
    }

    internal override void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
    {
      base.FirstPass(imageSection, image, context);
      try
      {
        UID = GetUID();

        // update namespace info in the context AND save relevant info in the section itself
        if (IsNamespaceUIDPresent)
        {
          context.NamespaceUid = NamespaceUid = GetNamespaceUID(context);
        }
        else
        {
          NamespaceUid = context.NamespaceUid;
        }

        // update memsize info in the context AND save relevant info in the section itself
        if (IsMemsizePresent)
        {
          Memsize = context.Memsize = GetMemsize(context);
        }
        else
        {
          Memsize = context.Memsize;
        }

        // update UID info in the context AND save relevant info in the section itself
        if (IsTypeUidPresent)
        {
          context.ReferencedTypeUid = ReferencedTypeUid = GetTypeUID(context);
        }
        else
        {
          ReferencedTypeUid = context.ReferencedTypeUid;
        }

        Metadata = GetMetadata(context);
      }
      catch (Exception e)
      {
        // A section that fails to parse is logged and kept with whatever fields were set before
        // the failure.
        Trace.WriteLine($"An error occured during parsing, skipping this section. Exception Message:\n{e.Message}\n");
      }
    }

    internal override void SecondPass()
    {
      Name = Image.GetNameForOffset(GetNameOffset());
      // A UID of 0 is looked up when no namespace UID was known.
      ParentSection = (ProgramPartSection)Image.GetSectionForUID(NamespaceUid.GetValueOrDefault());

      // Sections without a resolvable parent are attached to the image's default namespace.
      // Namespace sections themselves are left parentless.
      if (ParentSection == null && !(this is NamespaceSection)) // this is a little pit of remaining ungracefulness from the root namespace mess
      {
        ParentSection = Image.DefaultNamespace;
      }

      ParentSection?.AddChild(this);
    }

    internal void AddChild(ProgramPartSection section)
    {
      m_Children.Add(section);
      OnChildAdded(section);
    }

		internal virtual void OnChildAdded(ProgramPartSection child)
		{
			
		}

    public override object Clone()
    {
      var ret = (ProgramPartSection)base.Clone();
      // The clone starts with no children, so it never shares the child list with the original.
      ret.m_Children = new List<ProgramPartSection>();
      return ret;
    }
  }

}
