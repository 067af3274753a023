// Stand-in for FMOD Studio's C# API (namespaces FMOD, FMOD.Studio) and its Unity integration (FMODUnity:
// RuntimeManager, RuntimeUtils, EventRefAttribute). A device that plays nothing: every event path, bus and VCA
// exists; each event instance keeps its playback state (start -> PLAYING, stop -> STOPPED at once), timeline
// position (as set; it does not advance), paused flag, parameters, volume and 3D attributes; buses, VCAs and
// global parameters keep their values. A live handle answers RESULT.OK; a default or freed handle answers
// RESULT.ERR_INVALID_HANDLE. A released instance is freed once it is stopped. Event lengths are 0 (no banks).
// All state is cleared on Engine.Reset.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_EVENT_NOTFOUND }

    public struct VECTOR { public float x, y, z; }

    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }

    /// <summary>The core system handle; the stand-in keeps nothing in it.</summary>
    public struct System { }

    /// <summary>The device's state, shared by all handles.</summary>
    internal static class Device
    {
        internal class Instance
        {
            public string path;
            public Studio.PLAYBACK_STATE state = Studio.PLAYBACK_STATE.STOPPED;
            public bool released, paused;
            public float volume = 1f;
            public int position;
            public ATTRIBUTES_3D attributes;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal static readonly Dictionary<int, Instance> Instances = new Dictionary<int, Instance>();
        internal static readonly Dictionary<string, float> BusVolumes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, float> VcaVolumes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        static int nextHandle = 1;

        static Device()
        {
            Engine.Resetting += () => { Instances.Clear(); BusVolumes.Clear(); VcaVolumes.Clear(); GlobalParameters.Clear(); };
        }

        internal static int Create(string path)
        {
            int handle = nextHandle++;
            Instances[handle] = new Instance { path = path };
            return handle;
        }

        internal static Instance Get(int handle) => Instances.TryGetValue(handle, out var i) ? i : null;

        internal static void Stop(int handle)
        {
            var i = Get(handle);
            if (i == null) return;
            i.state = Studio.PLAYBACK_STATE.STOPPED;
            if (i.released) Instances.Remove(handle);
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public struct EventInstance
    {
        internal int handle;
        internal EventInstance(int handle) { this.handle = handle; }

        Device.Instance State => Device.Get(handle);
        RESULT With(Action<Device.Instance> action)
        {
            var i = State;
            if (i == null) return RESULT.ERR_INVALID_HANDLE;
            action(i);
            return RESULT.OK;
        }
        /// <summary>
        /// The state goes straight to PLAYING. FMOD instead reports STARTING until its next update.
        /// </summary>
        public RESULT start() => With(i => { i.state = PLAYBACK_STATE.PLAYING; i.paused = false; });
        /// <summary>
        /// The mode argument is ignored, so ALLOWFADEOUT never passes through STOPPING as it can in
        /// FMOD.
        /// </summary>
        public RESULT stop(STOP_MODE mode) { var h = handle; return With(i => Device.Stop(h)); }
        public RESULT release()
        {
            var h = handle;
            return With(i => { i.released = true; if (i.state == PLAYBACK_STATE.STOPPED) Device.Instances.Remove(h); });
        }
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var i = State;
            state = i?.state ?? PLAYBACK_STATE.STOPPED;
            return i == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
        public RESULT getDescription(out EventDescription description)
        {
            var i = State;
            description = new EventDescription(i?.path);
            return i == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
        /// <summary>
        /// Any name is accepted and stored, and the value is not clamped. FMOD answers an error for
        /// a name the event does not define.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => With(i => i.parameters[name] = value);
        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            float v = 0f;
            var r = With(i => i.parameters.TryGetValue(name, out v));
            value = finalvalue = v;
            return r;
        }
        public RESULT setVolume(float volume) => With(i => i.volume = volume);
        public RESULT getVolume(out float volume) => getVolume(out volume, out _);
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            float v = 0f;
            var r = With(i => v = i.volume);
            volume = finalvolume = v;
            return r;
        }
        public RESULT setTimelinePosition(int position) => With(i => i.position = position);
        public RESULT getTimelinePosition(out int position)
        {
            int p = 0;
            var r = With(i => p = i.position);
            position = p;
            return r;
        }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => With(i => i.attributes = attributes);
    }

    /// <summary>An event as the (absent) banks describe it: known by its path only.</summary>
    public struct EventDescription
    {
        readonly string path;
        internal EventDescription(string path) { this.path = path; }

        public bool isValid() => path != null;
        public RESULT getPath(out string path) { path = this.path; return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT getLength(out int length) { length = 0; return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT createInstance(out EventInstance instance)
        {
            instance = isValid() ? new EventInstance(Device.Create(path)) : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT getInstanceList(out EventInstance[] array)
        {
            var p = path;
            array = Device.Instances.Where(kv => kv.Value.path == p).Select(kv => new EventInstance(kv.Key)).ToArray();
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>A bus. Every event is routed to the master bus "bus:/" only.</summary>
    public struct Bus
    {
        readonly string path;
        internal Bus(string path) { this.path = path; }

        public bool isValid() => path != null;
        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            Device.BusVolumes[path] = volume;
            return RESULT.OK;
        }
        public RESULT getVolume(out float volume) => getVolume(out volume, out _);
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = isValid() && Device.BusVolumes.TryGetValue(path, out var v) ? v : 1f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (path == "bus:/")
                foreach (var handle in Device.Instances.Keys.ToList()) Device.Stop(handle);
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        readonly string path;
        internal VCA(string path) { this.path = path; }

        public bool isValid() => path != null;
        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            Device.VcaVolumes[path] = volume;
            return RESULT.OK;
        }
        public RESULT getVolume(out float volume) => getVolume(out volume, out _);
        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = isValid() && Device.VcaVolumes.TryGetValue(path, out var v) ? v : 1f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>The Studio system: every path resolves; global parameters are kept.</summary>
    public struct System
    {
        public RESULT getEvent(string path, out EventDescription description) { description = new EventDescription(path); return path != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND; }
        public RESULT getBus(string path, out Bus bus) { bus = new Bus(path); return path != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND; }
        public RESULT getVCA(string path, out VCA vca) { vca = new VCA(path); return path != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND; }
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) { Device.GlobalParameters[name] = value; return RESULT.OK; }
        public RESULT getParameterByName(string name, out float value) => getParameterByName(name, out value, out _);
        public RESULT getParameterByName(string name, out float value, out float finalvalue)
        {
            value = finalvalue = Device.GlobalParameters.TryGetValue(name, out var v) ? v : 0f;
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    /// <summary>Marks a string field as an FMOD event path in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System();
        public static FMOD.System CoreSystem => new FMOD.System();

        /// <summary>
        /// A null path gives a default handle that answers ERR_INVALID_HANDLE, and no other path
        /// fails. FMODUnity instead throws EventNotFoundException for a path it cannot find.
        /// </summary>
        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            StudioSystem.getEvent(path, out var description);
            description.createInstance(out var instance);
            return instance;
        }

        /// <summary>
        /// Any non-null path yields a usable VCA. FMODUnity throws VCANotFoundException for an
        /// unknown path.
        /// </summary>
        public static FMOD.Studio.VCA GetVCA(string path)
        {
            StudioSystem.getVCA(path, out var vca);
            return vca;
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.VECTOR ToFMODVector(this Vector3 v) => new FMOD.VECTOR { x = v.x, y = v.y, z = v.z };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform) => new FMOD.ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
        };
    }
}
