/*
 * Owns two scan contexts, one for attachments and one for MIME items, both created by Init, so
 * Init must run before Close or the getters. Init starts a scan engine only for the attachments
 * context, passing it a property bag that carries a source id.
 */
using MailEssentials.Utilities.NativeWrappers;


namespace MEC.ExInfoStore
{
    /// <summary>
    /// ItemSourceController class
    /// </summary>
    class ItemSourceController
    {
        ItemSourceContext isCtxAttachments;
        ItemSourceContext isCtxMimeItem;


        /// <summary>
        /// Initialize ItemSourceController
        /// </summary>
        internal void Init()
        {
            isCtxAttachments = new ItemSourceContext();
            isCtxMimeItem = new ItemSourceContext();

            IPropertyBag pPropertyBag = PropertyBag.CreatePropertyBag();

            // The bag's only entry is a source id of 4, boxed as uint. The attachments context
            // passes this bag to every engine Init and Uninit.
            object sourceId = 4u;
            pPropertyBag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref sourceId);


            isCtxAttachments.InitItemSourceContext((CalnoNor.IPropertyBag)pPropertyBag);

            Log.Info("ItemSourceController::Init >> Scan Engine initialized for Attachments only scanning");

        }

        /// <summary>
        /// Close ItemSourceController
        /// </summary>
        internal void Close()
        {
            isCtxAttachments.UninitItemSourceContext();
            // The MIME context gets no InitItemSourceContext call in Init. Uninitializing it here
            // only resets its fields when it holds no engine.
            isCtxMimeItem.UninitItemSourceContext();
        }

        internal ItemSourceContext ISCtxAttachments
        {
            get
            {
                return isCtxAttachments;
            }
        }

        internal ItemSourceContext ISCtxMimeItem
        {
            get
            {
                return isCtxMimeItem;
            }
        }

    }
}
