// Stand-in for the Perseus common manager library: the plug-in's data kept per tile layer.
using System;
using System.Collections.Generic;
using Rendario.Applications.Perseus.Plugin.Interfaces;

namespace Rendario.Applications.Perseus.Common.Manager
{
    /// <summary>
    /// A plug-in's own parameters for each tile layer.
    /// </summary>
    public interface ILayerDataCache<T> where T : class
    {
        /// <summary>
        /// The layer's parameters, or null for a null or unknown layer.
        /// </summary>
        T GetParameters(ITileLayer layer);

        /// <summary>
        /// The layer's parameters, created when the layer has none yet.
        /// </summary>
        T GetOrCreateParameters(ITileLayer layer);
    }

    /// <summary>
    /// Keeps the parameters by layer guid.
    /// </summary>
    public class LayerDataCache<T> : ILayerDataCache<T> where T : class, new()
    {
        private readonly Dictionary<Guid, T> parameters = new Dictionary<Guid, T>();

        public T GetParameters(ITileLayer layer)
        {
            T result = null;
            if (layer != null)
            {
                lock (this.parameters)
                {
                    this.parameters.TryGetValue(layer.Guid, out result);
                }
            }
            return result;
        }

        public T GetOrCreateParameters(ITileLayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException("layer");
            }
            lock (this.parameters)
            {
                T result;
                if (!this.parameters.TryGetValue(layer.Guid, out result))
                {
                    result = new T();
                    this.parameters.Add(layer.Guid, result);
                }
                return result;
            }
        }
    }
}
