/*
 * Base class for wires in a schema diagram, built on a Northwoods Go link. It keeps the wire's
 * orthogonal route in a LinkGeometry, whose CurveOrthoDef segments carry per-segment Moved and
 * Movable flags, and draws that route by copying its control points into the link's stroke. Each
 * edit method first changes the curve, then reports the edit through Changed with one of the
 * sub-hint constants, then calls UpdateStroke to rebuild the drawn points. The FromPort and ToPort
 * setters keep the document's connection manager in step: they take the old connection out of its
 * group and add the new one around the port swap, then refresh the affected groups. Highlighting
 * and junction handling are left to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

using Northwoods.Go;

using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;

using RALROVO.EvaluationEngine;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public abstract class PLCVisualLinkBase_GO : 
        GoLink, IPLCVisualLinkBase, IPLCVisualBase, IGoLink, IGoGraphPart, IPLCVisualLinkAux
    {
        /// <summary>
        /// Holds the wire's route, one CurveOrthoDef, with queries and bulk edits of its segment
        /// flags. It changes the curve directly and records nothing; the outer link methods call it
        /// and report the change themselves.
        /// </summary>
        public class LinkGeometry : ICurve, ICloneable
        {
            #region ICurve

            /// <summary>
            /// Besides storing the new curve, the setter resets the two public counters; the
            /// segment flags that FirstChangedSegment and LastChangedSegment read come with the new
            /// curve object.
            /// </summary>
            public CurveOrthoDef Curve { get { return m_Curve; } set { m_Curve = value; firstChangedPoint = 2; lastChangedPoint = 0; } }

            /// <summary>
            /// First changed segment point. 
            /// </summary>
            public int FirstChangedSegment
            {
                get
                {
                    // int.MinValue is the 'nothing moved' result, returned for an empty curve or
                    // when no segment has Moved set; callers must test for it before using the
                    // value as an index.
                    int result = int.MinValue;
                    if (!this.Curve.IsEmpty)
                    {
                        // Scans upward, so the lowest moved index wins: with Moved set on segments
                        // 2 and 4 of six, the result is 2.
                        for (int pI = 0; pI < this.Curve.ControlSegmentsCount; pI++)
                        {
                            CurveOrthoDefFlag segmentFlags = this.Curve.GetSegmentFlags(pI);
                            if (segmentFlags.Moved)
                            {
                                result = pI;
                                break;
                            }
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Last changed segment point. 
            /// </summary>
            public int LastChangedSegment
            {
                get
                {
                    int result = int.MinValue;
                    if (!this.Curve.IsEmpty)
                    {
                        // Scans downward from the last segment, so with Moved set on segments 2
                        // and 4 of six the result is 4.
                        for (int pI = this.Curve.ControlSegmentsCount - 1; pI >= 0; pI--)
                        {
                            CurveOrthoDefFlag segmentFlags = this.Curve.GetSegmentFlags(pI);
                            if (segmentFlags.Moved)
                            {
                                result = pI;
                                break;
                            }
                        }
                    }
                    return result;
                }
            }
            public int firstChangedPoint = 2;
            public int lastChangedPoint = 0;

            /// <summary>
            /// Устанавливает флаги всей кривой
            /// </summary>
            /// <param name="flgs"></param>
            public void SetFlags(List<CurveOrthoDefFlag> flgs)
            {
                // A null list leaves the curve untouched; otherwise flag i goes to segment i for
                // each i below the list's count, and segments past the end of the list keep their
                // flags.
                if (flgs != null)
                    for (int pI = 0; pI < flgs.Count; pI++)
                        Curve.SetSegmentFlags(pI, flgs[pI]);
            }

            /// <summary>
            /// Проверяет, была ли изменена кривая
            /// </summary>
            /// <returns>Если кривая была изменена, то будет возвращено - true,
            /// если не была - false</returns>
            public bool IsCurveChanged()
            {
                bool result = false;
                // An empty curve counts as unchanged; otherwise the first segment with Moved set
                // ends the scan with true.
                if (!Curve.IsEmpty)
                {
                    for (int pI = 0; pI < Curve.ControlSegmentsCount; pI++)
                    {
                        CurveOrthoDefFlag segmentFlags = Curve.GetSegmentFlags(pI);
                        if (segmentFlags.Moved)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Сбрасывает все флаги кривой парадоксов
            /// </summary>
            /// <returns>Был ли изменен хоть один флаг</returns>
            public bool ResetCurveChanged(
                out List<CurveOrthoDefFlag> oldvalue, 
                out List<CurveOrthoDefFlag> newvalue)
            {
                bool toret = false;
                // Both outputs stay null and false is returned when nothing was moved, so the
                // caller has nothing to record.
                oldvalue = newvalue = null;
                if (IsCurveChanged())
                {
                    toret = true;
                    // The old list is kept for the change record; each new entry is a clone with
                    // Moved cleared, so the flags written back are separate objects from those in
                    // oldvalue.
                    oldvalue = Curve.GetAllSegmentFlags();
                    newvalue = new List<CurveOrthoDefFlag>();
                    for (int pI = 0; pI < oldvalue.Count; pI++)
                    {
                        newvalue.Add(oldvalue[pI].Clone() as CurveOrthoDefFlag);
                        newvalue[pI].Moved = false;
                        Curve.SetSegmentFlags(pI, newvalue[pI]);
                    }
                }
                return toret;
            }

            /// <summary>
            /// Устанавливает все флаги кроме первого и последнего - в состояние Movedф
            /// </summary>
            /// <returns></returns>
            public bool SetCurveChanged(
                out List<CurveOrthoDefFlag> oldvalue, 
                out List<CurveOrthoDefFlag> newvalue)
            {
                // Always reports a change, even when the inner flags were already Moved, so the
                // caller records ChangedFlags every time.
                bool toret = true;
                oldvalue = Curve.GetAllSegmentFlags();
                newvalue = new List<CurveOrthoDefFlag>();
                for (int pI = 0; pI < oldvalue.Count; pI++)
                {
                    newvalue.Add(oldvalue[pI].Clone() as CurveOrthoDefFlag);
                    // The first and last segments keep their Moved value and every inner one
                    // becomes Moved; with four segments, 1 and 2 are set while 0 and 3 stay as
                    // they were.
                    if (pI != 0 && pI != oldvalue.Count - 1)
                        newvalue[pI].Moved = true;
                    Curve.SetSegmentFlags(pI, newvalue[pI]);
                }
                return toret;
            }

            public PointF FindNearestPoint(PointF P)
            {
                return m_Curve.FindNearestPoint(P);
            }

            public PointF FindNearestPoint(PointF P, out float distance)
            {
                return m_Curve.FindNearestPoint(P, out distance);
            }

            public void Move(SizeF offset)
            {
                m_Curve.Move(offset);
            }

            /// <summary>
            /// Starts as an empty horizontal curve; the link's edit methods check IsEmpty before
            /// touching it.
            /// </summary>
            private CurveOrthoDef m_Curve = new CurveOrthoDef(0, OrthoOrientation.HORIZONTAL);

            #endregion

            #region IClonable ==========================================

            public object Clone()
            {
                // MemberwiseClone copies the two int counters by value but would share the curve
                // reference, so the curve is cloned on its own and the two geometries hold
                // separate CurveOrthoDef objects.
                LinkGeometry clone =
                    (LinkGeometry)this.MemberwiseClone();

                clone.m_Curve = // Cloning the reference field separately
                    m_Curve.Clone() as CurveOrthoDef;

                return clone;
            }
            #endregion
        }

        /// <summary>
        /// Sub-hint codes passed as the first argument of Changed below, one per kind of edit to
        /// the wire's geometry or flags, so whoever receives the change can tell the edits apart.
        /// </summary>
        public const int ChangedGeometry = 10102;
        public const int MovedSegment = 10059;
        public const int MovedPath = 10057;
        public const int ChangedCurve = 10100;
        public const int InsertedSegment = 10055;
        public const int RemovedSegment = 10054;
        public const int ChangedFlags = 10101;

        /// <summary>
        /// Same value as the node, group and object base classes use for their visual-state change.
        /// </summary>
        public const int ChangedVisualState = 11000;

        /// <summary>
        /// Этот флаг м.б. установлен только, когда будет осуществлен вывод на печать
        /// </summary>
        protected bool Printing = false;

        /// <summary>
        /// Created in the constructor and replaced through the Geometry setter; Curve and the edit
        /// methods read through it, so it has to stay non-null.
        /// </summary>
        protected LinkGeometry m_Geometry;

        #region Визуальный объект

        public abstract void SaveToXML(System.Xml.XmlWriter p_xml_writer);
        public abstract void LoadFromXML(System.Xml.XmlReader reader, double fileVersion);

        /// <summary>
        /// Визуальные атрибуты, которые используются для формирования внешнего вида объекта
        /// </summary>
        public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
        {
            get
            {
                PLCSchemaVisualAttributes attribs = null;
                // While Printing is set the wire takes the print attributes from the user
                // settings, otherwise the screen ones.
                if (Printing)
                    attribs = MainForm.UserSettings.FUPLAPrintVisualAttributes;
                else
                    attribs = MainForm.UserSettings.FUPLAVisualAttributes;

                return attribs;
            }
        }

        /// <summary>
        /// Функция убирает объект с документа, всего лишь.
        /// В будущем, после оптимизации, нужно разные объекты удалять по разному - чтобы не
        /// вызвалась какая-то авария.
        /// </summary>
        public virtual void RemoveFromDocument()
        {
            // Ports are cleared first so the FromPort and ToPort setters drop this wire's
            // connection from its group and refresh the port groups while the link is still in the
            // document, because LinkManager is found through the document.
            this.FromPort = null;
            this.ToPort = null;
            this.Remove();
        }

        /// <summary>
        /// Схема, являющаяся родительской для объекта
        /// </summary>
        public PLCSchemaDocument ParentSchemaDocument
        {
            get
            {
                return this.Document as PLCSchemaDocument;
            }
        }

        #endregion

        #region Работа с портами

        #region FromPort & ToPort

        public override IGoPort FromPort
        {
            get { return base.FromPort; }
            set
            {
                // Assigning the port the link already has skips all bookkeeping and only passes
                // the value to the base.
                if (value != FromPort)
                {
                    // Outside a schema document there is no connection manager, so the port is
                    // just set.
                    if (LinkManager != null)
                    {
                        // Captured before the swap: once base.FromPort changes, FromPortAsBase
                        // returns the new port, yet the old port's group still has to be
                        // refreshed.
                        PLCVisualPortBase oldPort = this.FromPortAsBase;

                        // Branch for a value that is not a PLCVisualPortBase, null included, which
                        // disconnects the wire's start from the group bookkeeping.
                        if (!(value is PLCVisualPortBase))
                        {
                            if (ToPortAsBase != null && FromPortAsBase != null)
                            {
                                // RemoveConnection has to run before the swap, because LinkGroup
                                // is found through FromPortAsBase and needs both ends set.
                                LinkGroup.RemoveConnection(FromPortAsBase, ToPortAsBase);

                                base.FromPort = value;
                                // Both the far end's group and the old start port's group are
                                // refreshed after the connection is gone.
                                LinkManager.GetPortGroup(ToPortAsBase).UpdateState();
                                LinkManager.GetPortGroup(oldPort).UpdateState();
                            }
                            else base.FromPort = value;
                        }
                        else
                        {
                            // A new base port while both ends are connected: the old pair leaves
                            // its group and the new pair is added to the group of ToPort, the end
                            // that stays.
                            if (ToPortAsBase != null && FromPortAsBase != null)
                            {
                                LinkGroup.RemoveConnection(FromPortAsBase, ToPortAsBase);
                                LinkManager.GetPortGroup(ToPortAsBase)
                                    .AddConnection(value as PLCVisualPortBase, ToPortAsBase);
                                base.FromPort = value;
                                LinkManager.GetPortGroup(ToPortAsBase).UpdateState();
                                LinkManager.GetPortGroup(oldPort).UpdateState();
                            }
                            else if (ToPortAsBase != null)
                            {
                                // Only ToPort was a base port, so there was no connection yet; the
                                // new pair is added to ToPort's group before the swap.
                                LinkManager.GetPortGroup(ToPortAsBase).AddConnection
                                    (value as PLCVisualPortBase, ToPortAsBase);
                                base.FromPort = value; 
                                // After the swap both ends are base ports, so LinkGroup resolves
                                // and can be refreshed.
                                LinkGroup.UpdateState();
                            }
                            else base.FromPort = value;
                        }
                    }
                    else base.FromPort = value;
                }
                else base.FromPort = value;
            }
        }

        /// <summary>
        /// Mirror of FromPort with the ends exchanged: the group kept and refreshed is the one of
        /// FromPortAsBase.
        /// </summary>
        public override IGoPort ToPort
        {
            get { return base.ToPort; }
            set
            {
                if (value != ToPort)
                {
                    if (LinkManager != null)
                    {
                        // Captured before the swap for the same reason as in FromPort:
                        // ToPortAsBase returns the new port afterwards.
                        PLCVisualPortBase oldPort = this.ToPortAsBase;

                        if (!(value is PLCVisualPortBase))
                        {
                            if (ToPortAsBase != null && FromPortAsBase != null)
                            {
                                LinkGroup.RemoveConnection(FromPortAsBase, ToPortAsBase);

                                base.ToPort = value;
                                LinkManager
                                    .GetPortGroup(oldPort).UpdateState();
                                LinkManager
                                    .GetPortGroup(FromPortAsBase).UpdateState();
                            }
                            else base.ToPort = value;
                        }
                        else
                        {
                            if (ToPortAsBase != null && FromPortAsBase != null)
                            {
                                LinkGroup
                                    .RemoveConnection(FromPortAsBase, ToPortAsBase);
                                // The new pair is added to the group of the start port, which does
                                // not change in this setter.
                                LinkManager.GetPortGroup(FromPortAsBase)
                                    .AddConnection(value as PLCVisualPortBase, FromPortAsBase);

                                base.ToPort = value;

                                LinkManager
                                    .GetPortGroup(oldPort).UpdateState();
                                LinkManager
                                    .GetPortGroup(FromPortAsBase).UpdateState();
                            }
                            else if (FromPortAsBase != null)
                            {
                                LinkManager.GetPortGroup(FromPortAsBase)
                                    .AddConnection(value as PLCVisualPortBase, FromPortAsBase);
                                base.ToPort = value; 
                                // LinkGroup is non-null here because both ends are now base ports.
                                LinkGroup.UpdateState();
                            }
                            else base.ToPort = value;
                        }
                    }
                    else base.ToPort = value;
                }
                else base.ToPort = value;
            }
        }

        #endregion

        /// <summary>
        /// Группа коннкетов, которой принадлежит данная связь - или она измениться, когда линка 
        /// будет переподключена.
        /// </summary>
        public PLCVisualConnectionGroup LinkGroup
        {
            get
            {
                // A wire has a group only when it is in a schema document and both ends are base
                // ports; the group is looked up by the start port.
                PLCVisualConnectionGroup res = null;
                PLCVisualConnectionsManager manager = LinkManager;
                if (manager != null && FromPortAsBase != null && ToPortAsBase != null)
                {
                    res = manager.GetPortGroup(FromPortAsBase);
                }
                return res;
            }
        }

        /// <summary>
        /// Менеджер группы, которой принадлежит линка. В основном используется для работы с остальными
        /// группами.
        /// </summary>
        public PLCVisualConnectionsManager LinkManager
        {
            get
            {
                // Null when the link is not in a PLCSchemaDocument; the port setters then skip all
                // group bookkeeping.
                PLCVisualConnectionsManager manager = null;
                if (ParentSchemaDocument != null)
                {
                    manager = ParentSchemaDocument.LinkManager;
                }
                return manager;
            }
        }

        /// <summary>
        /// Ссылка на группу портов, к которой мы подключены
        /// </summary>
        public Type GroupType
        {
            get
            {
                // Null when the wire has no group, for example while one end is not a base port.
                if (LinkGroup == null) return null;
                return LinkGroup.SourceType;
            }
        }

        #region Виртуальные порты

        /// <summary>
        /// "Настоящий" FromPort
        /// </summary>
        public PLCVisualPort FromPortAsReal
        {
            get
            {
                return FromPort as PLCVisualPort;
            }
        }

        /// <summary>
        /// "Настоящий" ToPort
        /// </summary>
        public PLCVisualPort ToPortAsReal
        {
            get
            {
                return ToPort as PLCVisualPort;
            }
        }

        /// <summary>
        /// FromPort как база порта, даже для портов-выводов из групп без заголовка
        /// </summary>
        public PLCVisualPortBase FromPortAsBase
        {
            get
            {
                return FromPort as PLCVisualPortBase;
            }
        }

        /// <summary>
        /// ToPort как база порта, даже для портов-выводов из групп без заголовка
        /// </summary>
        public PLCVisualPortBase ToPortAsBase
        {
            get
            {
                return ToPort as PLCVisualPortBase;
            }
        }

        /// <summary>
        /// Является FromPort "настоящим" - ну, не из группы без заголовка с заведомо предусмотренными
        /// направлениями, а - из группы выводов или группы параметров???
        /// </summary>
        public bool IsFromPortReal
        {
            get
            {
                return FromPortAsReal != null;
            }
        }

        /// <summary>
        /// Является ToPort "настоящим" - ну, не из группы без заголовка с заведомо предусмотренными
        /// направлениями, а - из группы выводов или группы параметров???
        /// </summary>
        public bool IsToPortReal
        {
            get
            {
                return ToPortAsReal != null;
            }
        }

        #endregion

        #region Опознание "вывод" или "ввод"

        public bool IsFromPortSource
        {
            get
            {
                // Only a real port can be a source: a base port that is not a PLCVisualPort gives
                // false here and in IsFromPortDest.
                if (IsFromPortReal && FromPortAsReal.LogicalDirection ==
                        RALROVO.AlvoTix.IDE.GadgetVisualDescriptors.TerminalLogicalDirection.OUT)
                    return true;
                else return false;
            }
        }

        public bool IsFromPortDest
        {
            get
            {
                if (IsFromPortReal && FromPortAsReal.LogicalDirection ==
                        RALROVO.AlvoTix.IDE.GadgetVisualDescriptors.TerminalLogicalDirection.IN)
                    return true;
                else return false;
            }
        }

        public bool IsToPortSource
        {
            get
            {
                // Same test on the end port; a wire whose ends are only base ports is neither
                // source nor destination at either end.
                if (IsToPortReal && ToPortAsReal.LogicalDirection ==
                        RALROVO.AlvoTix.IDE.GadgetVisualDescriptors.TerminalLogicalDirection.OUT)
                    return true;
                else return false;
            }
        }

        public bool IsToPortDest
        {
            get
            {
                if (IsToPortReal && ToPortAsReal.LogicalDirection ==
                        RALROVO.AlvoTix.IDE.GadgetVisualDescriptors.TerminalLogicalDirection.IN)
                    return true;
                else return false;
            }
        }

        #endregion 

        #endregion

        /// <summary>
        /// Есть ли какой-либо 'сорс' на линии? Проходит по всей кривой портов. 
        /// </summary>
        public bool HasSource
        {
            get
            {
                bool res = false;
                // No group gives false, also for a wire connected at one end only.
                if (this.LinkGroup != null)
                {
                    res = LinkGroup.HasSource;
                }
                return res;
            }
        }

        #region ICurve

        public ICurve Geometry
        {
            get { return m_Geometry; }
            set
            {
                // Only LinkGeometry is accepted, since the edit methods read its curve and flags.
                if (!(value is LinkGeometry))
                    throw new Exception(
                      "Cannot assign object of type [" + value.GetType().ToString() +
                      "], because type [ " + typeof(LinkGeometry).ToString() + " ] is needed!!!");

                object oldobj = m_Geometry;
                m_Geometry = value as LinkGeometry;
                // The old and new geometry objects go into the change record, and the stroke is
                // rebuilt only after that.
                Changed(ChangedGeometry, 0, oldobj, RectangleF.Empty, 0, m_Geometry, RectangleF.Empty);
                UpdateStroke();
            }
        }

        protected virtual void UpdateStroke()
        {
            // The stroke update is kept out of the undo history because the curve edit that led
            // here is already recorded under its own sub-hint; the previous setting is restored
            // afterwards so an outer caller's choice survives.
            bool old_skipsUndo = this.SkipsUndoManager;
            this.SkipsUndoManager = true;
            // An empty curve clears the stroke by giving it no points.
            if (!this.Curve.IsEmpty)
                SetPoints(this.Curve.GetAllControlPoints().ToArray());
            else
                SetPoints(new PointF[0]);
            // Marks the cached bounds stale so they are recomputed from the new points.
            InvalidBounds = true;
            this.SkipsUndoManager = old_skipsUndo;
        }

        /// <summary>
        /// Use this function instead of direct assignment to Curve property. 
        /// Changes history.
        /// </summary>
        /// <param name="curve"></param>
        protected void SetCurve(CurveOrthoDef curve, bool copy)
        {
            // Captures the curve object being replaced for the change record. With copy false the
            // caller's object becomes the wire's curve, so later edits to it change the wire.
            object oldVal = Curve;

            if (copy)
                this.m_Geometry.Curve =
                    curve.Clone() as CurveOrthoDef;
            else this.m_Geometry.Curve = curve;

            Changed(ChangedCurve, 0, oldVal, RectangleF.Empty, 0, Curve, RectangleF.Empty);
            UpdateStroke();
        }

        #endregion

        protected PLCVisualLinkBase_GO() : base()
        {
            // Every link starts with an empty curve, so the edit methods do nothing until SetCurve
            // or Geometry gives it points.
            m_Geometry = new LinkGeometry();
        }

        /// <summary>
        /// Clears Moved on every segment and records ChangedFlags, but only when at least one
        /// segment had been moved.
        /// </summary>
        public void ResetCurveChanged()
        {
            if (!Curve.IsEmpty)
            {
                List<CurveOrthoDefFlag> oldvalue = null;
                List<CurveOrthoDefFlag> newvalue = null;
                if (m_Geometry.ResetCurveChanged(out oldvalue, out newvalue))
                    Changed(ChangedFlags, 0, oldvalue, RectangleF.Empty, 0, newvalue, RectangleF.Empty);
            }
        }
        
        /// <summary>
        /// Marks every inner segment as moved while the end segments keep their flags; for a
        /// non-empty curve a ChangedFlags record is made on each call.
        /// </summary>
        public void SetCurveChanged()
        {
            if (!Curve.IsEmpty)
            {
                List<CurveOrthoDefFlag> oldvalue = null;
                List<CurveOrthoDefFlag> newvalue = null;
                if (m_Geometry.SetCurveChanged(out oldvalue, out newvalue))
                    Changed(ChangedFlags, 0, oldvalue, RectangleF.Empty, 0, newvalue, RectangleF.Empty);
            }
        }

        public void MoveSegment(int index, SizeF offset)
        {
            if (!Curve.IsEmpty)
            {
                // The segment is moved first and its flags are read afterwards.
                Curve.MoveControlSegment(index, offset, true);

                CurveOrthoDefFlag flags = Curve.GetSegmentFlags(index);
                int oldVal = flags.Moved ? 1 : 0;
                // Moved takes the value of Movable, so a segment with Movable false ends up with
                // Moved false even after being shifted.
                flags.Moved = flags.Movable;
                Curve.SetSegmentFlags(index, flags);

                // The old Moved state goes into the integer slot as 1 or 0 and the offset into the
                // rectangle's X and Y; moving segment 3 by (10, 0) records index 3, X 10, Y 0.
                Changed(MovedSegment, index, null, new RectangleF(offset.Width, offset.Height, 0, 0), oldVal, null, RectangleF.Empty);
                UpdateStroke();
            }
        }

        public void MovePath(SizeF vec)
        {
            if (!Curve.IsEmpty)
            {
                // Shifts the whole route by vec without touching flags; the vector is stored as
                // the record's rectangle size.
                Curve.Move(vec, false);
                Changed(MovedPath, 0, null, new RectangleF(PointF.Empty, vec), 0, null, RectangleF.Empty);
                UpdateStroke();
            }
        }

        public void InsertSegment(int segmentIndex, PointF point)
        {
            if (!Curve.IsEmpty)
            {
                Curve.InsertAt(segmentIndex, point);

                // The inserted point is kept as the rectangle's location.
                Changed(InsertedSegment, segmentIndex, null, new RectangleF(point, SizeF.Empty), 0, null, RectangleF.Empty);

                // Every inner segment becomes movable; since ActionCurveFlags records its own
                // ChangedFlags, one insert leaves two records, InsertedSegment then ChangedFlags.
                ActionCurveFlags(
                    delegate(CurveOrthoDefFlag a)
                    {
                        a.Movable = true;
                    }
                );

                UpdateStroke();
            }
        }

        public void RemoveSegment(int segmentIndex)
        {
            if (!Curve.IsEmpty)
            {
                // Only inner segments qualify: with five segments, indexes 1 to 3 can go, while 0
                // and 4 cannot.
                if (segmentIndex > 0 && segmentIndex < ControlSegmentsCount - 1)
                {
                    // The control point is read before removal so the record can carry it.
                    PointF p = Curve.GetControlPoint(segmentIndex);

                    // Only a zero-length segment is removed; any other index leaves the curve and
                    // the history untouched.
                    if (Curve.GetControlSegment(segmentIndex).Length == 0)
                    {
                        // All flags are saved before removal because the segment count changes
                        // with it.
                        List<CurveOrthoDefFlag> oldvalue = Curve.GetAllSegmentFlags();

                        Curve.RemoveAt(segmentIndex, (segmentIndex < ControlSegmentsCount - 1), true);

                        Changed(RemovedSegment, segmentIndex, oldvalue, new RectangleF(p.X, p.Y, 0, 0), 0, null, RectangleF.Empty);
                        UpdateStroke();
                    }
                }
            }
        }
        #region Curve

        public CurveOrthoDef Curve
        {
            get
            {
                return m_Geometry.Curve;
            }
        }

        /// <summary>
        /// The public entry always copies, so the caller can keep editing its own curve without
        /// affecting the wire.
        /// </summary>
        public void SetCurve(CurveOrthoDef curve)
        {
            SetCurve(curve, true);
        }

        /// <summary>
        /// Applies action to each segment's flags, then forces Movable false on the first and last
        /// segment whatever action did, writes every flag back and records one ChangedFlags for the
        /// whole curve.
        /// </summary>
        public void ActionCurveFlags(Action<CurveOrthoDefFlag> action)
        {
            if (!Curve.IsEmpty)
            {
                List<CurveOrthoDefFlag> oldvalue = Curve.GetAllSegmentFlags();
                List<CurveOrthoDefFlag> newvalue = Curve.GetAllSegmentFlags();

                for (int seg = 0; seg < Curve.ControlSegmentsCount; seg++)
                {
                    action(newvalue[seg]);

                    // For a one-segment curve both checks apply to segment 0.
                    if (seg == 0) newvalue[seg].Movable = false;
                    if (seg == Curve.ControlSegmentsCount - 1) 
                        newvalue[seg].Movable = false;
                    
                    Curve.SetSegmentFlags(seg, newvalue[seg]);
                }

                Changed(ChangedFlags, 0, oldvalue, RectangleF.Empty, 0, newvalue, RectangleF.Empty);
            }
        }

        public int ControlPointsCount
        {
            get
            {
                return Curve.ControlPointsCount;
            }
        }

        public int ControlSegmentsCount
        {
            get { return Curve.ControlSegmentsCount; }
        }

        /// <summary>
        /// Point and segment indexes differ by one at the far end: if segments 2 to 4 were moved,
        /// FirstChangedPoint is 2 and LastChangedPoint is 5. With nothing moved both carry the
        /// int.MinValue sentinel, the last one plus one.
        /// </summary>
        public int FirstChangedPoint { get { return m_Geometry.FirstChangedSegment; } }
        public int LastChangedPoint { get { return m_Geometry.LastChangedSegment + 1; } }

        public int FirstChangedSegment { get { return m_Geometry.FirstChangedSegment; } }
        public int LastChangedSegment { get { return m_Geometry.LastChangedSegment; } }

        #endregion

        /// <summary>
        /// Сетка
        /// </summary>
        public virtual Grid ActualGrid
        {
            get
            {
                // Null when the link is not in a schema document.
                Grid grid = null;
                PLCSchemaDocument doc = ParentSchemaDocument;
                if (doc != null)
                    grid = doc.ActualGrid;

                return grid;
            }
        }

        public override void DoResize(GoView view, RectangleF origRect, PointF newPoint, int whichHandle, GoInputState evttype, SizeF min, SizeF max)
        {
            base.DoResize(view, origRect, newPoint, whichHandle, evttype, min, max);
        }

        #region IPLCVisualLinkAux Members

        /// <summary>
        /// Highlighting, visual appearance and creating or inserting junctions on the wire are left
        /// to each subclass.
        /// </summary>
        public abstract void SetGroupHightlight(bool highlighted);

        public abstract void UpdateLinkVisualAppearance(bool tr);

        public abstract bool Highlight { get; set; }

        public abstract Pen HighlightPen { get; set; }

        public abstract float HighlightPenWidth { get; set; }

        public abstract PLCJunctionPort CreateJunctionOnLink(PointF pos, float maxDelta);

        public abstract bool InsertJunctionOnLink(PLCJunctionPort port);

        public abstract PLCJunctionPort CreateJunctionOnLinkGroup(PointF pos, float maxDelta);

        #endregion
    }
}
