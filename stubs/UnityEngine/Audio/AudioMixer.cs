// Stand-in for Unity's UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity is not on this
// machine): nothing is mixed. A mixer holds its tree of groups and the values set on its exposed
// parameters, which GetFloat gives back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// A mixer with the groups of its asset, each given by its path from the master group
        /// ("Master/BaseMusic/ControlMusic"), parents before children.
        /// </summary>
        internal AudioMixer() { }

        public AudioMixer(params string[] groupPaths)
        {
            foreach (string path in groupPaths)
                groups.Add(new AudioMixerGroup(this, path));
        }

        /// <summary>The groups whose path contains subPath, in the order of the mixer's tree.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
            => groups.Where(g => g.path.Contains(subPath)).ToArray();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False, with 0, for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        internal readonly string path;

        internal AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            this.path = path;
            int slash = path.LastIndexOf('/');
            name = slash >= 0 ? path.Substring(slash + 1) : path;
        }

        public AudioMixer audioMixer { get; }
    }
}
