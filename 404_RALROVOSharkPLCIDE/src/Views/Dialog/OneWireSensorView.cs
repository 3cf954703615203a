/*
 * Exposes one detected OneWireSensor to the UI: its id parts, its compatible prototypes, the
 * chosen prototype, an import flag and a tick or cross image for already present sensors.
 * Prototype and import changes are written through to the wrapped sensor. FillCompatiblePrototypes
 * reloads the list, rebuilds the prototype views and reselects, and can clear the import flag when
 * nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class OneWireSensorView: ModelViewModel<OneWireSensor>
    {
        public ImageSource AlreadyPresentImage { get; set; }

        bool m_Import = false;
        public bool Import
        {
            get
            {
                return m_Import;
            }
            // Both the view and the model store value && CanBeImported. Requesting import for a
            // sensor with no compatible prototypes therefore stores false.
            set
            {
                DoPropertyChange(ref m_Import, nameof(Import), value && CanBeImported);
                WrappedItem.Import = value && CanBeImported;
            }
        }

        public bool CanBeImported
        {
            get
            {
                // Reads the model's current list, so the result changes only after a reload of the
                // compatible prototypes.
                return WrappedItem.CompatiblePrototypes.Any();
            }
        }

        public uint BusMasterId
        {
            get
            {
                return WrappedItem.BusMasterId;
            }
        }

        public ulong Address
        {
            get
            {
                return WrappedItem.Address;
            }
        }

        public byte FamilyId
        {
            get
            {
                return WrappedItem.FamilyId;
            }
        }

        public byte Crc
        {
            get
            {
                return WrappedItem.Crc;
            }
        }

        IEnumerable<OneWireCompatiblePrototypeView> m_CompatiblePrototypesView = new OneWireCompatiblePrototypeView[0];
        public IEnumerable<OneWireCompatiblePrototypeView> CompatiblePrototypes
        {
            get
            {
                return m_CompatiblePrototypesView;                
            }
        }

        OneWireCompatiblePrototypeView m_SelectedPrototype;
        public OneWireCompatiblePrototypeView SelectedPrototype
        {
            get
            {
                return m_SelectedPrototype;
            }
            set
            {
                m_SelectedPrototype = value;
                // Writes through to the model. A null here clears the model's choice, so the
                // model's getter falls back to its last compatible prototype on the next read.
                WrappedItem.SelectedPrototype = m_SelectedPrototype?.WrappedItem;
                RaisePropertyChanged(nameof(SelectedPrototype));
            }
        }

        public OneWireSensorView(OneWireSensor sensor) : base("", sensor)
        {
            // Prototypes must load before the views are built, and before SelectedPrototype is
            // read on the model.
            sensor.FillCompatiblePrototypes(true);

            m_CompatiblePrototypesView =
                sensor.CompatiblePrototypes.Select(x => new OneWireCompatiblePrototypeView(x)).ToArray();

            // The model's getter defaults to its last compatible prototype, so the initial
            // selection is that one. It is null when the list is empty.
            m_SelectedPrototype = m_CompatiblePrototypesView.FirstOrDefault(x=>x.WrappedItem == sensor.SelectedPrototype);

            string resourceName = (sensor.AlreadyPresent) ?
                "RALROVO.SharkPLC.IDE.Resources.Images.tick.png" :
                    "RALROVO.SharkPLC.IDE.Resources.Images.cross.png";
            if (resourceName != "")
            {
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

                if (stream != null)
                {
                    System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                    image.BeginInit();
                    image.StreamSource = stream;
                    image.EndInit();
                    // Freezing makes the bitmap read-only so it can be used from other threads.
                    image.Freeze();

                    AlreadyPresentImage = image;
                    RaisePropertyChanged(nameof(AlreadyPresentImage));
                }
            }
        }

        public void FillCompatiblePrototypes(bool useOnlyReleaseStatus)
        {
            if (WrappedItem != null)
            {
                WrappedItem.FillCompatiblePrototypes(useOnlyReleaseStatus);

                m_CompatiblePrototypesView =
                    WrappedItem.CompatiblePrototypes.Select(x => new OneWireCompatiblePrototypeView(x)).ToArray();

                RaisePropertyChanged(nameof(CompatiblePrototypes));

                // Matches by reference against the model's current pick. If that pick is missing
                // from the new list, this sets null, which also clears the model's choice.
                SelectedPrototype = m_CompatiblePrototypesView.FirstOrDefault(x => x.WrappedItem == WrappedItem.SelectedPrototype);

                RaisePropertyChanged(nameof(CanBeImported));

                // Clears import once no prototypes are left.
                if(!CanBeImported)
                {
                    Import = false;
                }
            }
        }
    }
}
