/*
 * Declares enums for border, pen and brush styles, coordinate units, comparison operators, font
 * styles, bar fill direction, button style, grid orientation, line kind and shape kind. Each
 * member carries an explicit integer, so its numeric value doesn't depend on its position.
 */
using System;
using System.Windows.Shapes;
using System.Windows;
using RALROVO.SCADA.Shared.Schemas;
using RALROVO.SCADA.Shared.Schemas.Dynamism.Data;
using RALROVO.SCADA.Shared.Schemas.Dynamism.Logic;
using System.Windows.Controls;
using Line = System.Windows.Shapes.Line;
using System.Drawing;
using System.Windows.Documents;
using RALROVO.Core.Persistence.Serialization;
using System.Xml.Serialization;
using RALROVO.SCADA.Shared.Schemas.Dynamism;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	#region enums

    public enum BorderStyle
    {
        vision1Simple = 0,

        vision1Raised = 1,
        vision1FlatRaised = 2,
        vision1None = 3,
        vision1Lowered = 4,
        vision1FlatLowered = 5
    }

    public enum PenStyle
    {
        psSolid = 0,
        psDash = 1,
        psDot = 2,
        psDashDot = 3,
        psDashDotDot = 4,
        psClear = 5,
        psInsideFrame = 6
    }

    public enum BrushStyle
    {
        bsSolid = 0,
        bsClear = 1,
        bsHorizontal = 2,
        bsVertical = 3,
        bsFDiagonal = 4,
        bsBDiagonal = 5,
        bsCross = 6,
        bsDiagCross = 7
    }

    /// <summary>
    /// Pixels is the only unit declared here.
    /// </summary>
    public enum CoordinateUnits
    {
        Pixels=0
    }


    /// <summary>
    /// Numbered 0 to 5 in the order equal, not equal, greater, greater-or-equal, less,
    /// less-or-equal.
    /// </summary>
    public enum ComparisonOperation
    {
        Eq = 0,
        Neq = 1,
        Gt = 2,
        Gte = 3,
        Lt = 4,
        Lte = 5
    }


	/// <summary>
	/// Members are distinct powers of two starting at 1, so they combine bitwise: Bold | Italic
	/// gives 6, and Bold | Underline gives 12. No member has the value 0.
	/// </summary>
	[Flags]
    public enum FontStyle
    {
        Regular = 1,

        Italic = 2,

        Bold = 4,

        Underline = 8,

        Strikeout = 16
    }

    public enum BarBackgroundDirection
    {
        FromBottom = 0,

        FromTop = 1,

        FromRight = 2,

        FromLeft = 3
    }

    public enum ButtonStyle
    {
        JalmeDorVision = 0,

        Cymerex = 1
    }

	public enum UniformGridOrientation
	{
		Vertical = 0,

		Horizontal = 1,
	}

	public enum LineKind
	{
		Line = 0,
		Poly = 1,
		Pipe = 2,
	}

	public enum ShapeKind
	{
		Rect = 0,

		RRect = 1,

		Ellipse = 2
	}
    #endregion
}
