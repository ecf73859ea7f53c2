using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components
{
    /// <summary>
    /// Service locator implementation that locates services from active component set
    /// </summary>
    public class k_ComponentSetServiceLocator : IServiceLocator
    {
        /// <summary>
        /// Initializes a new instance of <para>k_ComponentSetServiceLocator</para> class
        /// </summary>
        /// <param name="ak_ComponentLoader">IComponentLoader instance to get components from</param>
        /// <param name="as_SetId">set id to get from IComponentLoader</param>
        public k_ComponentSetServiceLocator(IComponentLoader ak_ComponentLoader, string as_SetId, bool ab_Recursive)
            : this(ak_ComponentLoader, new string[] { as_SetId }, ab_Recursive)
        {
        }

        /// <summary>
        /// Initializes a new instance of <para>k_ComponentSetServiceLocator</para> class
        /// </summary>
        /// <param name="ak_ComponentLoader">IComponentLoader instance to get components from</param>
        /// <param name="ak_SetIds">set ids to get from IComponentLoader</param>
        public k_ComponentSetServiceLocator(IComponentLoader ak_ComponentLoader, IEnumerable<string> ak_SetIds, bool ab_Recursive)
        {
            // The set ids are copied, so later changes to the caller's collection have no effect.
            if (ak_ComponentLoader == null)
            {
                throw new ArgumentNullException("ak_ComponentLoader");
            }

            if (ak_SetIds == null)
            {
                throw new ArgumentNullException("ak_SetIds");
            }

            mk_ComponentLoader = ak_ComponentLoader;
            mk_SetIds = new List<string>(ak_SetIds);
            mb_Recursive = ab_Recursive;
        }

        /// <summary>
        /// Gets current component sets
        /// </summary>
        public string[] SetIds
        {
            get
            {
                // This returns a copy, so editing the array does not change the lookup sets.
                return mk_SetIds.ToArray();
            }
        }

        public void AddSetId(string as_SetId)
        {
            // Duplicates are allowed, and a duplicated set is just searched twice.
            mk_SetIds.Add(as_SetId);
        }

        public bool RemoveSetId(string as_SetId)
        {
            return mk_SetIds.Remove(as_SetId);
        }

        /// <summary>
        /// Looks for a service with specified type in all active components of specified set
        /// </summary>
        /// <param name="ak_Type">Type of a service to search for</param>
        /// <returns>Object that is found in active component sets or null if not found</returns>
        public object FindService(Type ak_Type)
        {
            // Sets are searched in list order, and components in each set's order. The first
            // non-null service wins. An unknown set id throws ArgumentException from the loader.
            if (ak_Type == null)
            {
                throw new ArgumentNullException("ak_Type");
            }

            foreach (string ls_SetId in mk_SetIds)
            {
                // Only initialized components of that set are asked.
                IComponent[] lk_Components = mk_ComponentLoader.GetActiveComponents(ls_SetId, mb_Recursive);
                foreach (IComponent l_Component in lk_Components)
                {
                    object l_Object = l_Component.FindService(ak_Type);

                    if (l_Object != null)
                    {
                        return l_Object;
                    }
                }
            }

            return null;
        }

        private IComponentLoader mk_ComponentLoader;
        private List<string> mk_SetIds;
        private bool mb_Recursive;
    }
}
