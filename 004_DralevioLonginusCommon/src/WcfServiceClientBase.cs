/*
 * Generic client wrapper that keeps one WCF channel to a contract over unsecured named pipes and
 * reopens it when it is faulted or closed. The constructor builds a channel factory, lets a
 * subclass adjust it through PrepareChannelFactory, and opens a channel; failures there are only
 * traced. Each read of Face goes through EnsureValid, which under a lock calls Open on an unusable
 * channel, and Open closes the old one first. Dispose closes the channel, then the factory.
 */
using System;
using System.ServiceModel;
using System.Diagnostics;
using System.ServiceModel.Channels;

namespace Dralevio.Longinus.Common
{
    public class WcfServiceClientBase<IFace> : IDisposable where IFace : class
    {
        /// <summary>
        /// Конструктор по умолчанию подключает к сервису, который расположен на
        /// локальной машине (localhost). Имя сервиса совпадает с именем интерфейса
        /// контракта WCF-сервиса.
        /// </summary>
        public WcfServiceClientBase() : this (DefaultEndpointAddress){}

        protected static NetNamedPipeBinding DefaultBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

        /// <summary>
        /// The last path segment is the contract interface's simple name without its namespace;
        /// because the field is static in a generic class, it is built once per IFace type.
        /// </summary>
        protected static EndpointAddress DefaultEndpointAddress = new EndpointAddress(
            "net.pipe://localhost/SrcService/General/" + typeof(IFace).Name);

        protected IFace face;

        protected object syncRoot = new object();

        private EndpointAddress endpointAddress;

        protected ChannelFactory<IFace> channelFactory;

        public WcfServiceClientBase(EndpointAddress endpointAddress)
        {
            this.endpointAddress = endpointAddress;
            try
            {
                // The factory always uses DefaultBinding, whatever address is passed.
                channelFactory = new ChannelFactory<IFace>(DefaultBinding, endpointAddress);
                PrepareChannelFactory();
                Open();
            }
            catch (Exception ex)
            {
                // On failure the object still exists without a channel. A later Face read retries
                // Open; if the factory itself is null, that retry is traced and Face returns null.
                Trace.TraceError(ex.Message);
            }
        }

        public void Close()
        {
            try
            {
                if (Channel != null && Channel.State != CommunicationState.Closed)
                    Channel.Close();
            }
            catch (CommunicationException)
            {
                // A channel that cannot close gracefully is aborted so its resources are released;
                // any other exception is swallowed.
                Channel.Abort();
            }
            catch
            { }

            face = null;
        }

        public IFace Face
        {
            get
            {
                EnsureValid();
                return face;
            }
        }

        private void Open()
        {
            Close();

            face = channelFactory.CreateChannel();

        }

        private IChannel Channel { get { return (IChannel)face; } }

        private CommunicationState State 
        { 
            get 
            { 
                // A missing channel counts as Faulted, so IsValid is false and EnsureValid opens
                // one.
                if (face == null)
                    return CommunicationState.Faulted; 
                else 
                    return Channel.State;
            }
        }

        /// <summary>
        /// Перегруженный метод подготовки
        /// </summary>
        protected virtual void PrepareChannelFactory()
        {

        }

        protected bool IsValid
        {
            get
            {
                CommunicationState state = State;
                return state != CommunicationState.Faulted && state != CommunicationState.Closed && state != CommunicationState.Closing;
            }
        }

        protected bool EnsureValid()
        {
            lock (syncRoot)
            {
                if (IsValid)
                    return true;

                try
                {
                    Open();
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.Message);
                    return false;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                Close();
                channelFactory.Close(TimeSpan.FromSeconds(5));
            }
            catch
            {
                channelFactory = null;
                face = null;
            }
        }

        #endregion
    }
}
