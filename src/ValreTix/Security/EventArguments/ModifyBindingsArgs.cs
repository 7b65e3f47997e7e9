/*
 * Holds a WCF endpoint address and an array of binding elements as two settable values.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ValreTix.Security.EventArguments
{
    public class ModifyBindingsArgs
    {
        private BindingElement[] _Bindings;

        /// <summary>
        /// The array reference is stored and returned as is, so changes made to its elements are
        /// seen by every holder.
        /// </summary>
        public System.ServiceModel.Channels.BindingElement[] Bindings
        {
            get
            {
                return _Bindings;
            }
            set
            {
                _Bindings = value;
            }
        }

        private EndpointAddress _Endpoint;

        public System.ServiceModel.EndpointAddress Endpoint
        {
            get
            {
                return _Endpoint;
            }
            set
            {
                _Endpoint = value;
            }
        }

    }
}
