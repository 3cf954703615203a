/*
 * Exports the HMI editor's built-in SVG images through MEF. Each image has a display name, a pack
 * URI into the editor assembly's embedded resources, and a fixed Guid as its identity. The first
 * five are arrows and symbols; the last five stand for alarm states.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Hmi.Base.Resources;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public static class ImageResources
    {
        /// <summary>
        /// Each field is exported as HmiDefaultImageResource, so importers of that type receive
        /// every image in this class.
        /// </summary>
        [Export]
        public static readonly HmiDefaultImageResource ArrowUp = new HmiDefaultImageResource("Arrow-Up.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/up.svg"), new Guid("56F02E93-2C94-44D5-A321-BCAA23B8CCBB"));

        [Export]
        public static readonly HmiDefaultImageResource ArrowDown = new HmiDefaultImageResource("Arrow-Down.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/down.svg"), new Guid("333DB819-180B-4E5B-8424-0BE83755D6E5"));

        [Export]
        public static readonly HmiDefaultImageResource GadgetTpg = new HmiDefaultImageResource("Gadget-TPG.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_tpg.svg"), new Guid("9D079CFC-6134-4BED-9A22-BBA85AEE6F44"));

        [Export]
        public static readonly HmiDefaultImageResource Plus = new HmiDefaultImageResource("Symbol-Plus.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/plus.svg"), new Guid("BE8F8623-809A-47C9-87C9-9D2F9BE3848A"));

        [Export]
        public static readonly HmiDefaultImageResource Minus = new HmiDefaultImageResource("Symbol-Minus.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/minus.svg"), new Guid("1EECEDFE-7109-47B4-A647-E20D7E3EFD45"));

        /// <summary>
        /// The alarm-state images cover normal, active, active acknowledged, memory and memory
        /// acknowledged. Two of the display names contain a space.
        /// </summary>
        [Export]
        public static readonly HmiDefaultImageResource NormalStateImage = new HmiDefaultImageResource("Alarm-Normal.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_none.svg"), new Guid("9576F1DB-2F7F-423E-8F99-20804252EFE2"));

        [Export]
        public static readonly HmiDefaultImageResource ActiveStateImage = new HmiDefaultImageResource("Alarm-Active.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_new.svg"), new Guid("9237CBA3-10B7-4F20-AA46-EBF43D28AE92"));

        [Export]
        public static readonly HmiDefaultImageResource ActiveAcknowledgedStateImage = new HmiDefaultImageResource("Alarm-Active Acknowledged.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_ack.svg"), new Guid("58023B36-45E5-4FA2-9FB5-899215B334FC"));

        [Export]
        public static readonly HmiDefaultImageResource MemoryStateImage = new HmiDefaultImageResource("Alarm-Memory.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_reset.svg"), new Guid("63A36204-204B-4862-AF67-98BFBEAC79FF"));

        [Export]
        public static readonly HmiDefaultImageResource MemoryAcknowledgedStateImage = new HmiDefaultImageResource("Alarm-Memory Acknowledged.svg", new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/gadget_alarm_ack_reset.svg"), new Guid("4D08CA4B-4038-48A3-B8F0-823D9FF11E85"));
    }
}
