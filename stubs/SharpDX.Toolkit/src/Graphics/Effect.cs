// Stand-in for the SharpDX Toolkit renderer: an effect that compiles and runs no shader; parameters only keep the values set on them.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// Compiled effect bytes; the stand-in keeps them unread.
    /// </summary>
    public sealed class EffectData
    {
        public byte[] Bytes { get; private set; }

        public static EffectData Load(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return new EffectData { Bytes = memory.ToArray() };
        }

        public static EffectData Load(byte[] buffer)
        {
            return new EffectData { Bytes = buffer };
        }
    }

    /// <summary>
    /// A pool of effects sharing constant buffers.
    /// </summary>
    public sealed class EffectPool : Component
    {
    }

    public class Effect : GraphicsResource
    {
        public Effect(GraphicsDevice device, EffectData effectData, EffectPool effectPool = null) : base(device)
        {
            EffectData = effectData;
            Pool = effectPool;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection(this);
            CurrentTechnique = Techniques[0];
        }

        public Effect(GraphicsDevice device, byte[] bytecode, EffectPool effectPool = null) : this(device, EffectData.Load(bytecode), effectPool)
        {
        }

        public EffectData EffectData { get; }

        public EffectPool Pool { get; }

        public EffectParameterCollection Parameters { get; }

        public EffectTechniqueCollection Techniques { get; }

        public EffectTechnique CurrentTechnique { get; set; }

        public virtual Effect Clone()
        {
            var clone = new Effect(GraphicsDevice, EffectData, Pool) { Name = Name };
            foreach (var parameter in Parameters)
            {
                clone.Parameters[parameter.Name].CopyFrom(parameter);
            }

            return clone;
        }
    }

    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
        private readonly List<EffectParameter> ordered = new List<EffectParameter>();

        /// <summary>
        /// The stand-in has no reflection data, so a parameter exists once it is asked for by name.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }

                if (!parameters.TryGetValue(name, out var parameter))
                {
                    parameter = new EffectParameter(name, ordered.Count);
                    parameters.Add(name, parameter);
                    ordered.Add(parameter);
                }

                return parameter;
            }
        }

        public EffectParameter this[int index] => ordered[index];

        public int Count => ordered.Count;

        public bool Contains(string name) => parameters.ContainsKey(name);

        public IEnumerator<EffectParameter> GetEnumerator() => ordered.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum EffectResourceType
    {
        None,
        ShaderResourceView,
        SamplerState,
    }

    public sealed class EffectParameter
    {
        private object value;

        internal EffectParameter(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }

        public int Index { get; }

        /// <summary>
        /// The kind of resource the parameter holds; the stand-in tells it from the value set on it.
        /// </summary>
        public EffectResourceType ResourceType
        {
            get
            {
                switch (value)
                {
                    case SamplerState _: return EffectResourceType.SamplerState;
                    case Texture _: return EffectResourceType.ShaderResourceView;
                    case Buffer _: return EffectResourceType.ShaderResourceView;
                    default: return EffectResourceType.None;
                }
            }
        }

        internal void CopyFrom(EffectParameter other)
        {
            value = other.value is Array array ? array.Clone() : other.value;
        }

        public void SetValue<T>(T value) where T : struct
        {
            this.value = value;
        }

        public void SetValue<T>(ref T value) where T : struct
        {
            this.value = value;
        }

        public void SetValue<T>(T[] values) where T : struct
        {
            this.value = values?.Clone();
        }

        public void SetValue<T>(int index, T value) where T : struct
        {
            if (!(this.value is T[] values) || values.Length <= index)
            {
                var grown = new T[index + 1];
                (this.value as T[])?.CopyTo(grown, 0);
                values = grown;
            }

            values[index] = value;
            this.value = values;
        }

        public T GetValue<T>() where T : struct
        {
            return value is T v ? v : default(T);
        }

        public Matrix GetMatrix()
        {
            return GetValue<Matrix>();
        }

        public void SetResource<T>(T resourceValue) where T : class
        {
            value = resourceValue;
        }

        public void SetResource<T>(params T[] resourceValues) where T : class
        {
            value = resourceValues;
        }

        public T GetResource<T>() where T : class
        {
            return value as T;
        }
    }

    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly Effect effect;
        private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection(Effect effect)
        {
            this.effect = effect;
        }

        /// <summary>
        /// The stand-in has no reflection data, so a technique exists once it is asked for.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                var technique = techniques.Find((t) => t.Name == name);
                if (technique == null)
                {
                    technique = new EffectTechnique(effect, name);
                    techniques.Add(technique);
                }

                return technique;
            }
        }

        public EffectTechnique this[int index]
        {
            get
            {
                while (techniques.Count <= index)
                {
                    techniques.Add(new EffectTechnique(effect, techniques.Count.ToString()));
                }

                return techniques[index];
            }
        }

        public int Count => techniques.Count;

        public bool Contains(string name) => techniques.Exists((t) => t.Name == name);

        public IEnumerator<EffectTechnique> GetEnumerator() => techniques.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(Effect effect, string name)
        {
            Effect = effect;
            Name = name;
            Passes = new EffectPassCollection();
        }

        public Effect Effect { get; }

        public string Name { get; }

        public EffectPassCollection Passes { get; }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> passes = new List<EffectPass>();

        internal EffectPassCollection()
        {
            passes.Add(new EffectPass("0"));
        }

        public EffectPass this[int index] => passes[index];

        public EffectPass this[string name] => passes.Find((p) => p.Name == name);

        public int Count => passes.Count;

        public IEnumerator<EffectPass> GetEnumerator() => passes.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Binds the pass's shaders and resources; the stand-in binds nothing.
        /// </summary>
        public void Apply()
        {
        }

        public void UnApply(bool resetShaderStages = false)
        {
        }
    }
}
