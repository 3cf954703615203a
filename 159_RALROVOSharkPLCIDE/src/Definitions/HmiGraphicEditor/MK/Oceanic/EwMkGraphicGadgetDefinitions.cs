/*
 * Defines the Oceanic set of embedded graphic gadgets as static definition objects, each exported
 * through MEF under the IHmiGadgetDefinition contract. Each definition pairs a title, the shared
 * category path, a pack URI to an icon, a key string and a WPF view type with an export delegate.
 * When invoked, a delegate receives one edited gadget and the export parameters, reads the
 * gadget's attached properties, and builds the matching Oceanic data object. Every delegate turns
 * Left and Top into grid-cell X and Y, resolves the visibility variable link into a data pointer,
 * and maps booleans to 1U or 0U. The definitions share no mutable state; only the link button also
 * reads the target template's page list.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    using RALROVO.HmiData.EmbeddedWizard.MK.Oceanic; // The Oceanic gadgets first, where both sets name one
    /// <summary>
    /// A static class that holds the definitions and nothing else. Static field initializers run in
    /// textual order the first time the type is initialised, so each definition object is built
    /// once. Any importer of a field's export then receives that same object. The order of
    /// declaration does not affect any export mapping, because no field refers to another.
    /// </summary>
    public static class EwMkGraphicGadgetDefinitions
    {
        #region Generator Generated
        /// <summary>
        /// This is the simplest shape in the set: cell position, a visibility pointer and one value
        /// pointer. X and Y are editor coordinates divided by the gadget's grid size and truncated
        /// to uint. For example, Left 50 on a grid of 8 gives 6.25, which exports as X = 6, so a
        /// gadget placed between grid lines lands in the cell at or before it. No size is exported.
        /// </summary>
        [Export(typeof(IHmiGadgetDefinition))]
        public static EwMkGraphicGadgetDefinition
            AutoModeIndicator = new EwMkGraphicGadgetDefinition(
                "Auto Mode Indicator",
                "Embedded Graphic Gadgets/Oceanic",
                new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/autoModeIndicator_16.png"),
                "ew_AutoModeIndicator_Oceanic",
                typeof(AutoModeIndicatorGadgetView),
                (gadget, exportParameters) => new AutoModeIndicator
                {
                    X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                    Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                    VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                    Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()
                });

            /// <summary>
            /// This button exports no value variable. Instead it carries PageId, the zero-based
            /// position of a target page in the template's page list, along with its grid-cell
            /// size. It also carries a ButtonTypeButtonData that bundles button type, caption,
            /// image path and icon id. Because this lambda has a statement body, the page lookup
            /// runs before the object initializer, so PageId is known when the LinkButton is
            /// created.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
            LinkButton = new EwMkGraphicGadgetDefinition(
                "Link Button",
                "Embedded Graphic Gadgets/Oceanic",
                new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/linkButton_16.png"),
                "ew_LinkButton_Oceanic",
                typeof(LinkButtonGadgetView),
                (gadget, exportParameters) =>
                {
                    // The gadget stores its target page as a Guid. The exported object needs a
                    // numeric index instead, so the Guid is looked up below in the template's page
                    // list.
                    Guid pageId = EwMkGadgetProperties.PageIdProperty.Get(gadget);
                    // EditorPages is copied into an array so it can be indexed by the uint loop
                    // counter. The order this sequence yields is the order that gives each page
                    // its exported index, so reordering pages in the template changes the PageId
                    // written for the same target.
                    var pages = exportParameters.TargetTemplate.EditorPages.ToArray();

                    // The index starts at 0 and is kept if no page carries the stored Guid. A
                    // target that is missing from the list therefore exports the same PageId as
                    // the first page, and an empty page list also yields 0.
                    uint pageIndex = 0;
                    // The loop has no break, so every page is compared. If two pages carried the
                    // same Guid, the later one would set the final index. Example: for pages with
                    // ids A, B, C and a stored id of B, the match at i = 1 leaves pageIndex at 1,
                    // and the check for C changes nothing.
                    for (var i = 0U; i < pages.Length; i++)
                    {
                        // A match stores the array position itself, so PageId counts from zero in
                        // the order of the array built above.
                        if (pages[i].Id == pageId)
                            pageIndex = i; 
                    }

                    // Width and Height go through the same grid division and truncation as X and
                    // Y. For example, a gadget 96 wide on a grid of 8 exports Width 12, and one
                    // 100 wide exports 12 as well. The caption and the image source go into
                    // separate TextData wrappers, and the image source passes through
                    // ToEwMkImagePath first.
                    return new LinkButton
                        {
                            X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                            Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                            VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                            PageId = pageIndex,
                            Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                            Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                            ButtonTypeAndData = new ButtonTypeButtonData
                            {
                                ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                                Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                                ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() },
                                IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget)
                            }
                        };
                });

            /// <summary>
            /// Same ButtonTypeButtonData block as the link button, but with a Value data pointer
            /// from the gadget's main variable link in place of a page index. Size is exported in
            /// grid cells. The icon button_16.png is shared with the secondary, primary push and
            /// secondary push buttons.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                PrimaryButton = new EwMkGraphicGadgetDefinition(
                    "Primary Button",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/button_16.png"),
                    "ew_PrimaryButton_Oceanic",
                    typeof(PrimaryButtonGadgetView),
                    (gadget, exportParameters) => new PrimaryButton 
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                        Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                        ButtonTypeAndData = new ButtonTypeButtonData
                            {
                                ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                                Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                                ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() },
                                IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget)
                            }
                    });

            /// <summary>
            /// This repeats PrimaryButton field for field; only the title, key, view type and
            /// produced SecondaryButton type differ. The two lambdas are independent copies, so a
            /// change to one mapping is not picked up by the other and has to be made in each.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                SecondaryButton = new EwMkGraphicGadgetDefinition(
                    "Secondary Button",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/button_16.png"),
                    "ew_SecondaryButton_Oceanic",
                    typeof(SecondaryButtonGadgetView),
                    (gadget, exportParameters) => new SecondaryButton
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                        Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                        ButtonTypeAndData = new ButtonTypeButtonData
                            {
                                ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                                Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                                ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() },
                                IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget)
                            }
                    });

            /// <summary>
            /// This setter's export carries nothing beyond cell position, the visibility pointer
            /// and the value pointer. Whatever width, height or range the gadget has in the editor
            /// is not written by this mapping, and no Min or Max pointer is produced.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                BarDigitalSetter = new EwMkGraphicGadgetDefinition(
                    "Bar Digital Setter",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/barDigitalSetter_16.png"),
                    "ew_BarDigitalSetter_Oceanic",
                    typeof(BarDigitalSetterGadgetView),
                    (gadget, exportParameters) => new BarDigitalSetter
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Exports the same four fields as BarDigitalSetter. The two differ only in title,
            /// icon, key, view type and the produced CircleDigitalSetter type.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                CircleDigitalSetter = new EwMkGraphicGadgetDefinition(
                    "Circle Digital Setter",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/circleDigitalSetter_16.png"),
                    "ew_CircleDigitalSetter_Oceanic",
                    typeof(CircleDigitalSetterGadgetView),
                    (gadget, exportParameters) => new CircleDigitalSetter
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// The 11x11 in the title is not read anywhere in this mapping. The export writes only
            /// position, visibility and the value pointer, so no size for this clock comes from the
            /// editor gadget.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                AnalogClock11 = new EwMkGraphicGadgetDefinition(
                    "Analog Clock 11x11",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/analogClock11_16.png"),
                    "ew_AnalogClock11_Oceanic",
                    typeof(AnalogClock11GadgetView),
                    (gadget, exportParameters) => new AnalogClock11
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Same mapping as AnalogClock11, with its own icon, key, view and produced type. Apart
            /// from visibility, the value variable link is the only data pointer this gadget
            /// exports.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                AnalogClock16 = new EwMkGraphicGadgetDefinition(
                    "Analog Clock 16x16",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/analogClock16_16.png"),
                    "ew_AnalogClock16_Oceanic",
                    typeof(AnalogClock16GadgetView),
                    (gadget, exportParameters) => new AnalogClock16
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Position, visibility and one value pointer, the same as the analog clocks. Nothing
            /// in the mapping encodes the 24-hour format; that difference lies only in the produced
            /// DigitalClock24h type and its view.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                DigitalClock24h = new EwMkGraphicGadgetDefinition(
                    "Digital Clock 24h",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/digitalClock24h_16.png"),
                    "ew_DigitalClock24h_Oceanic",
                    typeof(DigitalClock24hGadgetView),
                    (gadget, exportParameters) => new DigitalClock24h
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Identical mapping to DigitalClock24h apart from title, icon, key, view and the
            /// produced DigitalClock12h type.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                DigitalClock12h = new EwMkGraphicGadgetDefinition(
                    "Digital Clock 12h",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/digitalClock12h_16.png"),
                    "ew_DigitalClock12h_Oceanic",
                    typeof(DigitalClock12hGadgetView),
                    (gadget, exportParameters) => new DigitalClock12h
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// The field and the produced class share the name Date. Because new Date names a type,
            /// lookup skips the static field and binds to a type from the imported gadget data
            /// namespaces. Like the clocks, it exports only position, visibility and a value
            /// pointer.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                Date = new EwMkGraphicGadgetDefinition(
                    "Date",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/date_16.png"),
                    "ew_Date_Oceanic",
                    typeof(DateGadgetView),
                    (gadget, exportParameters) => new Date
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Adds Min and Max as data pointers, each resolved from its own variable link, so the
            /// range is read from program variables rather than fixed numbers. DisplayIcons is 1U
            /// when its boolean property is true and 0U otherwise. No width or height is exported.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                VerticalAnalogSetter = new EwMkGraphicGadgetDefinition(
                    "Vertical Analog Setter",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalAnalogSetter_16.png"),
                    "ew_VerticalAnalogSetter_Oceanic",
                    typeof(VerticalAnalogSetterView),
                    (gadget, exportParameters) => new VerticalAnalogSetter
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        DisplayIcons = EwMkGadgetProperties.DisplayIconsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Same mapping as VerticalAnalogSetter: value, Min and Max pointers plus the
            /// DisplayIcons flag. Orientation is carried only by the produced
            /// HorizontalAnalogSetter type and its view, not by any exported field.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                HorizontalAnalogSetter = new EwMkGraphicGadgetDefinition(
                    "Horizontal Analog Setter",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalAnalogSetter_16.png"),
                    "ew_HorizontalAnalogSetter_Oceanic",
                    typeof(HorizontalAnalogSetterView),
                    (gadget, exportParameters) => new HorizontalAnalogSetter
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        DisplayIcons = EwMkGadgetProperties.DisplayIconsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Position, visibility and value pointer only. Unlike the analog setters, there are no
            /// Min or Max pointers and no display flag.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                VerticalDigitalSetter = new EwMkGraphicGadgetDefinition(
                    "Vertical Digital Setter",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalDigitalSetter_16.png"),
                    "ew_VerticalDigitalSetter_Oceanic",
                    typeof(VerticalDigitalSetterGadgetView),
                    (gadget, exportParameters) => new VerticalDigitalSetter
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Same four exported fields as VerticalDigitalSetter. The two differ only in title,
            /// icon, key, view and produced type.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                HorizontalDigitalSetter = new EwMkGraphicGadgetDefinition(
                    "Horizontal Digital Setter",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalDigitalSetter_16.png"),
                    "ew_HorizontalDigitalSetter_Oceanic",
                    typeof(HorizontalDigitalSetterGadgetView),
                    (gadget, exportParameters) => new HorizontalDigitalSetter
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// Range comes from the Min and Max variable links, and DisplayLimits is mapped to 1U
            /// or 0U. The 8, 10 and 14 temperature setters share this mapping and the
            /// temperatureSetter_16.png icon, and differ only in title, key, view and produced
            /// type.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                TemperatureSetter8 = new EwMkGraphicGadgetDefinition(
                    "Temperature Setter 8x8",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/temperatureSetter_16.png"),
                    "ew_TemperatureSetter8_Oceanic",
                    typeof(TemperatureSetter8View),
                    (gadget, exportParameters) => new TemperatureSetter8
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        DisplayLimits = EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Same as TemperatureSetter8 field for field; the size in the title is not part of the
            /// exported data.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                TemperatureSetter10 = new EwMkGraphicGadgetDefinition(
                    "Temperature Setter 10x10",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/temperatureSetter_16.png"),
                    "ew_TemperatureSetter10_Oceanic",
                    typeof(TemperatureSetter10View),
                    (gadget, exportParameters) => new TemperatureSetter10
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        DisplayLimits = EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Third copy of the temperature setter mapping. A change to the range or flag handling
            /// has to be repeated in all three lambdas.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                TemperatureSetter14 = new EwMkGraphicGadgetDefinition(
                    "Temperature Setter 14x14",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/temperatureSetter_16.png"),
                    "ew_TemperatureSetter14_Oceanic",
                    typeof(TemperatureSetter14View),
                    (gadget, exportParameters) => new TemperatureSetter14
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        DisplayLimits = EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Position, visibility and a single value pointer. Unlike the temperature setters,
            /// there are no range pointers or flags.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                RoomTemperatureIndicator = new EwMkGraphicGadgetDefinition(
                    "Room Temperature Indicator",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/roomTemperatureIndicator_16.png"),
                    "ew_RoomTemperatureIndicator_Oceanic",
                    typeof(RoomTemperatureIndicatorGadgetView),
                    (gadget, exportParameters) => new RoomTemperatureIndicator
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer()

                    });

            /// <summary>
            /// This shows a fixed caption rather than a variable: there is no Value pointer, and
            /// the caption is taken from TextProperty into a TextData. Alignment comes from
            /// VerticalAlignmentProperty through ToEwMkAlign, and only Height is exported in grid
            /// cells. Font size is copied, bold and italic become 1U or 0U, and the colour passes
            /// through ToColorData.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                VerticalText = new EwMkGraphicGadgetDefinition(
                    "Vertical Text",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalText_16.png"),
                    "ew_VerticalText_Oceanic",
                    typeof(VerticalTextGadgetView),
                    (gadget, exportParameters) => new VerticalText
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                        Align = GadgetProperties.VerticalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                        Bold = GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U,
                        Italic = GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U,
                        Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                        Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()))
                    });

            /// <summary>
            /// Counterpart of VerticalText. It reads HorizontalAlignmentProperty instead of the
            /// vertical one and exports Width in grid cells instead of Height, for example 120 on a
            /// grid of 8 gives 15. Font size, bold and italic flags and colour are handled the same
            /// way.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                HorizontalText = new EwMkGraphicGadgetDefinition(
                    "Horizontal Text",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalText_16.png"),
                    "ew_HorizontalText_Oceanic",
                    typeof(HorizontalTextGadgetView),
                    (gadget, exportParameters) => new HorizontalText
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                        Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                        Bold = GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U,
                        Italic = GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U,
                        Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                        Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()))
                    });

            /// <summary>
            /// Carries the same styling fields as VerticalText, but the displayed content is a
            /// Value data pointer from the variable link instead of a fixed caption. Because of
            /// that, TextProperty is not read here.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                VerticalTextIndicator = new EwMkGraphicGadgetDefinition(
                    "Vertical Text Indicator",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalTextIndicator_16.png"),
                    "ew_VerticalTextIndicator_Oceanic",
                    typeof(VerticalTextIndicatorGadgetView),
                    (gadget, exportParameters) => new VerticalTextIndicator
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Align = GadgetProperties.VerticalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                        Bold = GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U,
                        Italic = GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U,
                        Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                        Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize()))
                    });

            /// <summary>
            /// Horizontal counterpart of VerticalTextIndicator: a Value pointer, horizontal
            /// alignment, Width instead of Height, and the same font, flag and colour mapping.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                HorizontalTextIndicator = new EwMkGraphicGadgetDefinition(
                    "Horizontal Text Indicator",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/horizontalTextIndicator_16.png"),
                    "ew_HorizontalTextIndicator_Oceanic",
                    typeof(HorizontalTextIndicatorGadgetView),
                    (gadget, exportParameters) => new HorizontalTextIndicator
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        FontSize = EwMkGadgetProperties.FontSizeProperty.Get(gadget),
                        Bold = GadgetProperties.BoldTextProperty.Get(gadget) ? 1U : 0U,
                        Italic = GadgetProperties.ItalicTextProperty.Get(gadget) ? 1U : 0U,
                        Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData(),
                        Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize()))
                    });

            /// <summary>
            /// As with Date, new Timer names a type, so it binds to a type from the imported data
            /// namespaces and not to this field. Max is a data pointer resolved from a variable
            /// link. IncrementBy is a value stored on the gadget itself and is cast to uint, so it
            /// is fixed at export rather than linked to a variable.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                Timer = new EwMkGraphicGadgetDefinition(
                    "Timer",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/timer_16.png"),
                    "ew_Timer_Oceanic",
                    typeof(TimerGadgetView),
                    (gadget, exportParameters) => new Timer
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        IncrementBy = (uint)(EwMkGadgetProperties.IncrementByProperty.Get(gadget))
                    });

            /// <summary>
            /// Exports a Value pointer, horizontal alignment, and a Format string wrapped in
            /// TextData. The format text is copied as stored, and this mapping does not compare it
            /// with the linked variable. No width is exported.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                ValueBlock4 = new EwMkGraphicGadgetDefinition(
                    "Value Block 4",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock4_16.png"),
                    "ew_ValueBlock4_Oceanic",
                    typeof(ValueBlock4GadgetView),
                    (gadget, exportParameters) => new ValueBlock4
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                    });

            /// <summary>
            /// Identical mapping to ValueBlock4, with its own title, icon, key, view and produced
            /// type.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                ValueBlock3 = new EwMkGraphicGadgetDefinition(
                    "Value Block 3",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock3_16.png"),
                    "ew_ValueBlock3_Oceanic",
                    typeof(ValueBlock3GadgetView),
                    (gadget, exportParameters) => new ValueBlock3
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                    });

            /// <summary>
            /// Same value, alignment and format mapping as the other value blocks.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                ValueBlock2 = new EwMkGraphicGadgetDefinition(
                    "Value Block 2",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock2_16.png"),
                    "ew_ValueBlock2_Oceanic",
                    typeof(ValueBlock2GadgetView),
                    (gadget, exportParameters) => new ValueBlock2
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                    });

            /// <summary>
            /// Last of the four value block definitions. All four lambdas are separate copies, so a
            /// change to the format or alignment mapping has to be made in each.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                ValueBlock1 = new EwMkGraphicGadgetDefinition(
                    "Value Block 1",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock1_16.png"),
                    "ew_ValueBlock1_Oceanic",
                    typeof(ValueBlock1GadgetView),
                    (gadget, exportParameters) => new ValueBlock1
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Align = GadgetProperties.HorizontalAlignmentProperty.Get(gadget).ToEwMkAlign(),
                        Format = new TextData { Text = EwMkGadgetProperties.FormatProperty.Get(gadget) }
                    });

            /// <summary>
            /// Value, Min and Max are variable-link pointers. Segments come from ToGaugeSegments,
            /// which receives the gadget, the property object and the export parameters as well as
            /// the property value. DisplayValue and DisplayLimits become 1U or 0U. Gauge14 and
            /// Gauge10 share gauge18_16.png as icon, while Gauge8 uses gauge12_16.png.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                Gauge14 = new EwMkGraphicGadgetDefinition(
                    "Gauge 14x14",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/gauge18_16.png"),
                    "ew_Gauge14_Oceanic",
                    typeof(Gauge14GadgetView),
                    (gadget, exportParameters) => new Gauge14
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        Segments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget).ToGaugeSegments(gadget, EwMkGadgetProperties.GaugeSegmentsProperty, exportParameters),
                        DisplayValue = EwMkGadgetProperties.DisplayValueProperty.Get(gadget) ? 1U : 0U,
                        DisplayLimits = EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Same mapping as Gauge14: three data pointers, segments through ToGaugeSegments, and
            /// two boolean flags. The 8x8 in the title is not exported as a size.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                Gauge8 = new EwMkGraphicGadgetDefinition(
                    "Gauge 8x8",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/gauge12_16.png"),
                    "ew_Gauge8_Oceanic",
                    typeof(Gauge8GadgetView),
                    (gadget, exportParameters) => new Gauge8
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        Segments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget).ToGaugeSegments(gadget, EwMkGadgetProperties.GaugeSegmentsProperty, exportParameters),
                        DisplayValue = EwMkGadgetProperties.DisplayValueProperty.Get(gadget) ? 1U : 0U,
                        DisplayLimits = EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Under and over limits are each read from their own property and passed through
            /// ToBarGraphLimits. Each call is given the property it came from, together with the
            /// gadget and the export parameters. Value, Min and Max are variable-link pointers, and
            /// Color passes through ToColorData.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                DynamicBarGraph = new EwMkGraphicGadgetDefinition(
                    "Dynamic Bar Graph",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/dynamicBarGraph_16.png"),
                    "ew_DynamicBarGraph_Oceanic",
                    typeof(DynamicBarGraphGadgetView),
                    (gadget, exportParameters) => new DynamicBarGraph
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        UnderLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphUnderLimitsProperty, exportParameters),
                        OverLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphOverLimitsProperty, exportParameters),
                        Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData()
                    });

            /// <summary>
            /// Adds a Base data pointer from BaseVariableProperty alongside Value, Min and Max. The
            /// limits and colour are mapped exactly as in DynamicBarGraph.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                BipolarDynamicBarGraph = new EwMkGraphicGadgetDefinition(
                    "Bipolar Dynamic Bar Graph",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bipolarDynamicBarGraph_16.png"),
                    "ew_BipolarDynamicBarGraph_Oceanic",
                    typeof(BipolarDynamicBarGraphGadgetView),
                    (gadget, exportParameters) => new BipolarDynamicBarGraph
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Base = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.BaseVariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        UnderLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphUnderLimitsProperty, exportParameters),
                        OverLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget).ToBarGraphLimits(gadget, EwMkGadgetProperties.BarGraphOverLimitsProperty, exportParameters),
                        Color = EwMkGadgetProperties.ColorProperty.Get(gadget).ToColorData()
                    });

            /// <summary>
            /// Third gauge definition, a copy of the Gauge14 mapping with its own title, key, view
            /// and produced type. It reuses the gauge18_16.png icon.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                Gauge10 = new EwMkGraphicGadgetDefinition(
                    "Gauge 10x10",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/gauge18_16.png"),
                    "ew_Gauge10_Oceanic",
                    typeof(Gauge10GadgetView),
                    (gadget, exportParameters) => new Gauge10
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Min = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MinVariableProperty).ToEwMkDataPointer(),
                        Max = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.MaxVariableProperty).ToEwMkDataPointer(),
                        Segments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget).ToGaugeSegments(gadget, EwMkGadgetProperties.GaugeSegmentsProperty, exportParameters),
                        DisplayValue = EwMkGadgetProperties.DisplayValueProperty.Get(gadget) ? 1U : 0U,
                        DisplayLimits = EwMkGadgetProperties.DisplayLimitsProperty.Get(gadget) ? 1U : 0U
                    });

            /// <summary>
            /// Instead of one fixed ButtonTypeButtonData, this button exports a table built from
            /// the gadget's state mappings. Each entry pairs a mapped value with its own button
            /// type, icon id, caption and image path. The lambda has a statement body so the table
            /// can be built, or left null, before the PrimarySwitchButton is created.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                PrimarySwitchButton = new EwMkGraphicGadgetDefinition(
                    "Primary Switch Button",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/switchButton_16.png"),
                    "ew_PrimarySwitchButton_Oceanic",
                    typeof(PrimarySwitchButtonGadgetView),
                    (gadget, exportParameters) =>
                    {
                        // Stays null when the gadget has no mappings list, and that null is passed
                        // through unchanged as SwitchButtonMapData on the exported button.
                        SwitchButtonMapData switchButtonMapData = null;
            
                        // Read once into a local, so the null test and the projection below work
                        // on the same list object.
                        var buttonStateMappings = EwMkGadgetProperties.ButtonStateMappingsProperty.Get(gadget);
                        // Only a null list is skipped. An empty list still produces a
                        // SwitchButtonMapData whose Map is an empty array, which differs from the
                        // null case in the output.
                        if (buttonStateMappings != null)
                        {
                            // Each mapping becomes a tuple of (int)Value and a new
                            // ButtonTypeButtonData. Select keeps the list order, and mappings with
                            // equal values are all kept. ToArray runs inside the delegate, so the
                            // map reflects the list as it stands at export. For example, mappings
                            // for 0 and 1 give a two-entry Map, 0 first.
                            switchButtonMapData = new SwitchButtonMapData
                            {
                                Map = buttonStateMappings.Select(m =>
                                    (
                                        (int)m.Value,
                                        new ButtonTypeButtonData
                                        {
                                            ButtonType = m.ButtonType.ToEwMkButtonType(),
                                            IconId = m.IconId,
                                            Text = new TextData { Text = m.Text },
                                            ImagePath = new TextData { Text = m.ImageSource.ToEwMkImagePath() }
                                        })).ToArray()
                            };
                        }
                        
                        // Position, grid-cell size and the Value pointer are computed the same way
                        // as for the push buttons. Only the button data differs: it comes from the
                        // table built above rather than from the single ButtonType, Text,
                        // ImageSource and IconId properties.
                        return new PrimarySwitchButton
                        {
                            X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                            Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                            VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                            Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                            Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                            Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                            SwitchButtonMapData = switchButtonMapData
                        };
                    });

            /// <summary>
            /// This repeats PrimarySwitchButton, with its own title, key, view and produced type.
            /// It shares the switchButton_16.png icon, and its table-building code is a separate
            /// copy that has to be kept in step by hand.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                SecondarySwitchButton = new EwMkGraphicGadgetDefinition(
                    "Secondary Switch Button",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/switchButton_16.png"),
                    "ew_SecondarySwitchButton_Oceanic",
                    typeof(SecondarySwitchButtonGadgetView),
                    (gadget, exportParameters) =>
                    {
                        // Null here means the gadget had no mappings list; it reaches the exported
                        // SecondarySwitchButton as a null SwitchButtonMapData.
                        SwitchButtonMapData switchButtonMapData = null;
            
                        // The mappings are fetched once, so the check and the Select see the same
                        // list.
                        var buttonStateMappings = EwMkGadgetProperties.ButtonStateMappingsProperty.Get(gadget);
                        // The only skipped case is a null list; an empty one still yields map data
                        // with a zero-length Map.
                        if (buttonStateMappings != null)
                        {
                            // Each mapping becomes an (int value, button data) tuple, in list
                            // order, with duplicate values kept. The same ToEwMkButtonType and
                            // ToEwMkImagePath conversions are used here as for the single-state
                            // buttons.
                            switchButtonMapData = new SwitchButtonMapData
                            {
                                Map = buttonStateMappings.Select(m =>
                                    (
                                        (int)m.Value,
                                        new ButtonTypeButtonData
                                        {
                                            ButtonType = m.ButtonType.ToEwMkButtonType(),
                                            IconId = m.IconId,
                                            Text = new TextData { Text = m.Text },
                                            ImagePath = new TextData { Text = m.ImageSource.ToEwMkImagePath() }
                                        })).ToArray()
                            };
                        }
                        
                        // Same position, size and Value handling as PrimarySwitchButton, with the
                        // table from above attached as SwitchButtonMapData.
                        return new SecondarySwitchButton
                        {
                            X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                            Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                            VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                            Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                            Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                            Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                            SwitchButtonMapData = switchButtonMapData
                        };
                    });

            /// <summary>
            /// Same export mapping as PrimaryButton, including the Value pointer, grid-cell Width
            /// and Height, and a ButtonTypeButtonData read from the gadget's own properties. Only
            /// the title, key, view and produced PrimaryPushButton type differ.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                PrimaryPushButton = new EwMkGraphicGadgetDefinition(
                    "Primary Push Button",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/button_16.png"),
                    "ew_PrimaryPushButton_Oceanic",
                    typeof(PrimaryPushButtonGadgetView),
                    (gadget, exportParameters) => new PrimaryPushButton
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                        Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                        ButtonTypeAndData = new ButtonTypeButtonData
                            {
                                ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                                Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                                ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() },
                                IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget)
                            }
                    });

            /// <summary>
            /// Push-button counterpart of SecondaryButton, with a mapping identical to
            /// PrimaryPushButton apart from title, key, view and produced type. It is the last of
            /// the four definitions that reuse button_16.png.
            /// </summary>
            [Export(typeof(IHmiGadgetDefinition))]
            public static EwMkGraphicGadgetDefinition
                SecondaryPushButton = new EwMkGraphicGadgetDefinition(
                    "Secondary Push Button",
                    "Embedded Graphic Gadgets/Oceanic",
                    new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/button_16.png"),
                    "ew_SecondaryPushButton_Oceanic",
                    typeof(SecondaryPushButtonGadgetView),
                    (gadget, exportParameters) => new SecondaryPushButton
                    {
                        X = ((uint)(GadgetProperties.LeftProperty.Get(gadget) / gadget.GetGridSize())),
                        Y = ((uint)(GadgetProperties.TopProperty.Get(gadget) / gadget.GetGridSize())),
                        VisibilityVariable = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VisibilityVariableProperty).ToEwMkDataPointer(),
                        Value = exportParameters.GetVariableLinkHmiOffsetData(gadget, EwMkGadgetProperties.VariableProperty).ToEwMkDataPointer(),
                        Width = ((uint)(GadgetProperties.WidthProperty.Get(gadget) / gadget.GetGridSize())),
                        Height = ((uint)(GadgetProperties.HeightProperty.Get(gadget) / gadget.GetGridSize())),
                        ButtonTypeAndData = new ButtonTypeButtonData
                            {
                                ButtonType = EwMkGadgetProperties.ButtonTypeProperty.Get(gadget).ToEwMkButtonType(),
                                Text = new TextData { Text = GadgetProperties.TextProperty.Get(gadget) },
                                ImagePath = new TextData { Text = EwMkGadgetProperties.ImageSourceProperty.Get(gadget).ToEwMkImagePath() },
                                IconId = EwMkGadgetProperties.IconIdProperty.Get(gadget)
                            }
                    });
        #endregion
    }
}
