/*
 * Holds the state kept for one hosted component: the component instance, its type, its constructor
 * arguments, the ServiceHost built for it, and endpoint descriptions keyed by string. Every
 * property is a plain get and set over a private field, so callers can replace any of them, even
 * the whole dictionary.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.WcfHost
{
    /// <summary>
    /// Класс описывает хостящийся компонент и его сервис
    /// </summary>
    internal class k_HostInfo
    {
        private object mk_Instance;
        private Type mk_Type;
        private object[] mk_Parameters;
        private ServiceHost mk_ServiceHost;
        private IDictionary<string, k_EndpointInfo> mk_EndpointInfos;

        public k_HostInfo()
        {
            // The dictionary starts empty rather than null, so EndpointInfos can be filled without
            // a null check unless a caller assigns another value.
            mk_EndpointInfos = new Dictionary<string, k_EndpointInfo>();
        }

        /// <summary>
        /// Хостящийся компонент Пфк
        /// </summary>
        public object Instance
        {
            get { return mk_Instance; }
            set { mk_Instance = value; }
        }

        /// <summary>
        /// Тип хостящегося компонента
        /// </summary>
        public Type Type
        {
            get { return mk_Type; }
            set { mk_Type = value; }
        }

        public object[] ConstructorParameters
        {
            get { return mk_Parameters; }
            set { mk_Parameters = value; }
        }

        public  ServiceHost ServiceHost
        {
            get { return mk_ServiceHost; }
            set { mk_ServiceHost = value; }
        }

        public IDictionary<string, k_EndpointInfo> EndpointInfos
        {
            get { return mk_EndpointInfos; }
            set { mk_EndpointInfos = value; }
        }
    }
}
