using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using System;
using System.Collections;
using System.IO;

using System.Runtime.InteropServices;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
    /// <summary>
    /// Zabespecuje prehravanie WAVE suborov pri nabehu Alarmov.
    /// Dovoluje sustredit spravu prehravania WAVE suborov na jedno miesto. 
    /// Prehrava aj WAV subory ktore sa nachadzaju na sieti.
    /// </summary>
    public class SoundFilePlayer
    {
        #region WIN API

        /// <summary>
        /// SetLastError lets GetLastWin32Error read the error code once the call has returned.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        static extern bool PlaySound(
           string pszSound, IntPtr hMod, SoundFlags sf);

        [Flags]
        public enum SoundFlags
        {
            /// <summary>play synchronously (default)</summary>
            SND_SYNC = 0x0000,
            /// <summary>play asynchronously</summary>
            SND_ASYNC = 0x0001,
            /// <summary>silence (!default) if sound not found</summary>
            SND_NODEFAULT = 0x0002,
            /// <summary>pszSound points to a memory file</summary>
            SND_MEMORY = 0x0004,
            /// <summary>loop the sound until next sndPlaySound</summary>
            SND_LOOP = 0x0008,
            /// <summary>don't stop any currently playing sound</summary>
            SND_NOSTOP = 0x0010,
            /// <summary>Windows NT 4.0: don't wait if the driver is busy</summary>
            SND_NOWAIT = 0x00002000,
            /// <summary>name is a registry alias</summary>
            SND_ALIAS = 0x00010000,
            /// <summary>alias is a predefined id</summary>
            SND_ALIAS_ID = 0x00110000,
            /// <summary>name is file name</summary>
            SND_FILENAME = 0x00020000,
            /// <summary>name is resource name or atom</summary>
            SND_RESOURCE = 0x00040004
        }
        #endregion

        /// <summary>
        /// Internal sound record of an alarm
        /// </summary>
        private class AlarmSoundRecord : IComparable
        {
            /// <summary>
            /// Alarm item
            /// </summary>
            private AlarmItem m_alarm_item = null;

            /// <summary>
            /// Sound settings
            /// </summary>
            private SoundSettings m_sound_settings = null;

            /// <summary>
            /// Actual repeat count to fire up the wave file
            /// </summary>
            private int m_actual_repeat_count = 0;

            /// <summary>
            /// Gets alarm item
            /// </summary>
            public AlarmItem AlarmItem
            {
                get
                {
                    return m_alarm_item;
                }
            }

            /// <summary>
            /// Gets or sets sound settings
            /// </summary>
            public SoundSettings SoundSettings
            {
                get { return m_sound_settings; }
                set { m_sound_settings = value; }
            }

            /// <summary>
            /// Initializes a new instance of AlarmSoundRecord class
            /// </summary>
            public AlarmSoundRecord(AlarmItem alarm_item, SoundSettings sound_settings)
            {
                m_alarm_item = alarm_item;
                m_sound_settings = sound_settings;
                // A repeat count of -1 means the sound repeats until it is removed; 0 means it
                // never plays.
                m_actual_repeat_count = sound_settings.RepeatCount;
            }

            /// <summary>
            /// To be called when the repeat was played once
            /// </summary>
            public void PlayedOnce()
            {
                // Only positive counts go down, so -1 stays endless and the count never drops
                // below 0.
                if( m_actual_repeat_count > 0 ) m_actual_repeat_count--;
            }

            /// <summary>
            /// Gets a boolean indicating if the sound item is to be played again
            /// </summary>
            public bool HasToPlay()
            {
                return ( m_actual_repeat_count == -1 || m_actual_repeat_count > 0 );
            }

            /// <summary>
            /// Compares this sound record with another sound record and return signed
            /// comparison value to perform sorting
            /// </summary>
            public int CompareTo(object obj)
            {
                if( null != obj && obj is AlarmSoundRecord )
                {
                    // Wav zvuky s vyssou prioritou idu najskor
                    // preto -1*
                    return -1 * ( (int)m_sound_settings.Priority 
                        - (int)((obj as AlarmSoundRecord).SoundSettings.Priority) );
                }
                return 0;
            }
        }

        /// <summary>
        /// Internal list of alarms with required notifications
        /// </summary>
        private ArrayList m_alarm_sound_queue;

        /// <summary>
        /// Actual alarm sound record being played
        /// </summary>
        private AlarmSoundRecord m_actual_sound = null;

        internal string m_default_wav_files_path;

        /// <summary>
        /// Initializes a new instance of SoundFilePlayer class
        /// </summary>
        public SoundFilePlayer()
        {
            m_alarm_sound_queue = new ArrayList();
        }

        /// <summary>
        /// Plays the sound for the alarm
        /// </summary>
        private void PlaySound( AlarmItem item, SoundSettings sound_settings )
        {
            if( null != item && null != sound_settings )
            {
                int ret_val = 0;
                try
                {
                    // Ak file v ramci workspace neexistuje, zobe z default adresara.
                    string file_name = sound_settings.WavFile;
                    if(!File.Exists(file_name))
                    {
                        // Falls back to a file with the same name in the default folder, e.g.
                        // C:\w\alarm.wav becomes <default>\alarm.wav; a null default path throws
                        // here and the catch skips playing.
                        file_name = m_default_wav_files_path.TrimEnd(Path.DirectorySeparatorChar)
                            + Path.DirectorySeparatorChar + Path.GetFileName(sound_settings.WavFile);
                    }

                    // Plays once and asynchronously; repeats come from RefreshSoundQueue calling
                    // again, which is how the repeat count gets counted down.
                    PlaySound( file_name,
                        System.IntPtr.Zero, 
                        SoundFlags.SND_ASYNC | SoundFlags.SND_FILENAME ); // SND_LOOP, nedavat, nestaci sledovat stav!
                }
                catch( Exception )
                {
                    ret_val = Marshal.GetLastWin32Error();
                }
            }
        }

        /// <summary>
        /// Stops playing of the sound
        /// </summary>
        private bool StopPlaying()
        {
            try
            {
                // A null sound name stops whatever sound is currently playing.
                PlaySound( null, System.IntPtr.Zero,
                    SoundFlags.SND_ASYNC 
                    | SoundFlags.SND_FILENAME ); // SND_LOOP, nedavat, nestaci sledovat stav!
                return true;
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Stop playing only when the alarm item still plays the sound otherwise it 
        /// does nothing
        /// </summary>
        private bool StopPlaying( AlarmItem alarm_item )
        {
            if( true == IsStillPlaying( alarm_item ) )
            {
                StopPlaying();
            }

            return true;
        }

        /// <summary>
        /// Checks if the system is still playing the sound
        /// </summary>
        private bool IsStillPlaying()
        {
            try
            {
                // With SND_NOSTOP and a null name the call fails while a sound is playing, so a
                // false return is read as still playing.
                if( false == PlaySound( null, System.IntPtr.Zero, 
                   SoundFlags.SND_ASYNC | SoundFlags.SND_NOSTOP 
                   | SoundFlags.SND_FILENAME ) ) // SND_LOOP, nedavat, nestaci sledovat stav!
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Checks if the system is still playing the sound for the
        /// specified alarm item
        /// </summary>
        private bool IsStillPlaying( AlarmItem item )
        {
            // Only reports playing when the current sound belongs to this alarm, so stopping one
            // alarm does not cut off another alarm's sound.
            if( null != m_actual_sound && m_actual_sound.AlarmItem == item
                && true == IsStillPlaying() )
                return true;
            return false;
        }

        /// <summary>
        /// Adds sound to be played for the alarm item specified
        /// with the sound settings specified
        /// </summary>
        public void AddSoundToQueue( AlarmItem item, SoundSettings sound_settings )
        {
            // One record per alarm item; a second request for the same item is ignored even if its
            // settings differ.
            if( false == IsSoundInQueue( item ) )
            {
               m_alarm_sound_queue.Add( 
                   new AlarmSoundRecord( item, sound_settings ) );
               // Re-sorting after each add keeps the highest priority at index 0, which
               // RefreshSoundQueue plays.
               SortQueue();
            }
        }

        /// <summary>
        /// Checks if there is a sound request for this
        /// alarm item already
        /// </summary>
        private bool IsSoundInQueue( AlarmItem item )
        {
            foreach( AlarmSoundRecord asr 
                in m_alarm_sound_queue )
            {
                if( asr.AlarmItem == item )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes sound from queue
        /// </summary>
        public void RemoveSoundFromQueue( AlarmItem item, bool force_stop )
        {
            if( true == IsSoundInQueue( item ) )
            {
                if( true == force_stop )
                {
                    StopPlaying( item );
                }

                AlarmSoundRecord asr_remove = null;
                foreach( AlarmSoundRecord asr 
                    in m_alarm_sound_queue )
                {
                    if( asr.AlarmItem == item )
                    {
                        asr_remove
                            = asr; break;
                    }
                }
                if( null != asr_remove )
                {
                    m_alarm_sound_queue.Remove( asr_remove );
                }
            }
        }

        /// <summary>
        /// Sorts the sound queue by alarm item priority
        /// </summary>
        private void SortQueue()
        {
            m_alarm_sound_queue.Sort();
        }

        /// <summary>
        /// Sweeps the queue and refreshes the sound to be played
        /// Strictly call from main gui thread.
        /// </summary>
        public void RefreshSoundQueue()
        {
            if( m_alarm_sound_queue.Count > 0 )
            {
                int index = 0;
                ArrayList items_to_remove = new ArrayList();
                // Only finished records at the head are removed; the sweep stops at the first
                // record that still has to play.
                while( index < m_alarm_sound_queue.Count )
                {
                    AlarmSoundRecord asr = 
                        ( m_alarm_sound_queue[ index ] as AlarmSoundRecord );

                    // zaust vsetky co nemaju playnut

                    if( false == asr.HasToPlay() )
                    {
                        items_to_remove.Add(
                            ( m_alarm_sound_queue[ index ] 
                            as AlarmSoundRecord ) );                        
                    }
                    else
                    {                        
                        break;
                    }

                    index++;
                }

                // Remove wav-to-plays, jeho alarm mensaural-reaction skoncil.
                foreach( AlarmSoundRecord asr in items_to_remove )
                {
                    m_alarm_sound_queue.Remove( asr );                   
                }
            }

            if( m_alarm_sound_queue.Count > 0 )
            {
                AlarmSoundRecord asr =
                    ( m_alarm_sound_queue[ 0 ] as AlarmSoundRecord );
                // Starts the head sound when nothing is playing, or cuts off the current sound
                // when the head has a higher priority. StopPlaying runs only once the priority
                // test passes.
                if( false == IsStillPlaying() // odkomentovane, 12.11.2007:kratky zvuk 
                    // preskakoval dlhsi co sa este len spustal.
                    || ( null != m_actual_sound &&
                        m_actual_sound.SoundSettings.Priority
                        < asr.SoundSettings.Priority
                        && true == StopPlaying()
                       // odkomentovane, 12.11.2007:kratky zvuk 
                       // preskakoval dlhsi co sa este len spustal. 
                        )
                   )
                {               
                    PlaySound( asr.AlarmItem, asr.SoundSettings );
                    // Each start uses up one repeat, so a count of 3 gives three plays over three
                    // refreshes, waiting each time for the previous play to end.
                    asr.PlayedOnce();
                    m_actual_sound = asr;                    
                }
            }            
        }
    }
}
