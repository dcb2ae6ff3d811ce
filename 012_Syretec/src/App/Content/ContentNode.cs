using System.Collections.Generic;

namespace App.Content
{
    internal class ContentNode
    {
        public PortRssiCallbacks.PortRssiCallback Title;

        public PortRssiCallbacks.PortRssiCallback Author;

        public PortRssiCallbacks.PortRssiCallback Summary;

        public ServerHandlers.ServerHandler Orientation;

        public PortRssiCallbacks.PortRssiCallback Body;

        public PortRssiCallbacks.PortRssiCallback Footer;

        public PortRssiCallbacks.PortRssiCallback Caption;

        public PortTrafficCallbacks.PortTrafficCallback Margin;

        public PortTrafficCallbacks.PortTrafficCallback Padding;

        private string label;

        public List<int> Ratings;

        public virtual int GetKind()
        {
            return 0;
        }

        /// <summary>
        /// The local port the node serves, and the external port its device comes in on.
        /// </summary>
        public virtual int GetPort()
        {
            return 0;
        }

        public virtual int GetHostPort()
        {
            return 0;
        }

        public string GetLabel()
        {
            return label;
        }

        /// <summary>
        /// Protected, so only the node or a subclass can change the label.
        /// </summary>
        protected void SetLabel(string c)
        {
            label = c;
        }

        /// <summary>
        /// Reset and Refresh do nothing here and exist only as override points.
        /// </summary>
        public virtual void Reset()
        {
        }

        public virtual void Refresh()
        {
        }

        public virtual bool IsReady()
        {
            // The base node never reports ready; a subclass must override this to signal
            // readiness.
            return false;
        }

        public ContentNode()
        {
            // Ratings starts as an empty list, so callers can add to or enumerate it without a
            // null check; the other public fields stay null until assigned.
            Ratings = new List<int>();
        }
    }
}
