// Stand-in for the kshoji MIDI plugin (jp.kshoji.unity.midi.win32.MidiPlugin), a device: the start program
// feeds it (ConnectDevice, NoteOn, NoteOff, DisconnectDevice) and the events reach listeners on the main thread
// at the start of the next frame.
using System;
using UnityEngine;

namespace jp.kshoji.unity.midi.win32
{
    public class MidiPlugin
    {
        public static MidiPlugin Instance { get; } = new MidiPlugin();
        /// The port's error text, null when the port opened fine.
        public static string JJ_midiError;
        public static bool JJ_midi_port_used_by_another_app;

        /// (device id, name)
        public event Action<string, string> DeviceAttached, DeviceDetached;
        /// (device id, channel, note number, velocity)
        public event Action<string, int, int, int> NoteOnReceived, NoteOffReceived;

        int m_lastId;
        string m_deviceId, m_deviceName;

        /// Opens the ports: nothing to open in the stand-in.
        public void Start() { }

        /// A keyboard is plugged in (one at a time: a previous one is unplugged first); returns its id.
        public string ConnectDevice(string name)
        {
            DisconnectDevice();
            string id = m_deviceId = (++m_lastId).ToString();
            m_deviceName = name;
            PlayerLoop.Post(() => DeviceAttached?.Invoke(id, name));
            return id;
        }

        public void DisconnectDevice()
        {
            if (m_deviceId == null) return;
            string id = m_deviceId, name = m_deviceName;
            m_deviceId = m_deviceName = null;
            PlayerLoop.Post(() => DeviceDetached?.Invoke(id, name));
        }

        /// A key pressed on the attached keyboard; false when no keyboard is attached.
        public bool NoteOn(int note, int velocity = 100, int channel = 0) => Send(true, channel, note, velocity);
        public bool NoteOff(int note, int velocity = 0, int channel = 0) => Send(false, channel, note, velocity);

        bool Send(bool on, int channel, int note, int velocity)
        {
            string id = m_deviceId;
            if (id == null) return false;
            PlayerLoop.Post(() => (on ? NoteOnReceived : NoteOffReceived)?.Invoke(id, channel, note, velocity));
            return true;
        }
    }
}
