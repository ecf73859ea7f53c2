/*
 * Keeps a registry of component definitions and of named sets built from them, and switches which
 * components are loaded, initialized and activated. Definitions and sets come from a loader XML
 * configuration or from the public add, exclude and delete calls. Each set holds an ordered list
 * of Add or Remove steps over components and other sets, and Unfold flattens that list into
 * components. ActivateSet compares the flattened list with the currently active entries. It tears
 * down the entries no longer wanted, creates and initializes new ones with the service locator,
 * activates them, and reports every collected failure in one k_ComponentLoaderException. The
 * active list is shared under a lock, while the component and set maps are used without one.
 */
using Dralevio.Configuration;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Dralevio.Common.Components
{
    /// <summary>
    /// Loads components and manages sets of components
    /// </summary>
    public class k_ComponentLoader : IComponentLoader
    {
        /// <summary>
        /// Gets the default loader configuration path: the application configuration file path with ".config" replaced by ".loader.config".
        /// </summary>        
        public static string GetDefaultConfigurationFilePath()
        {
            // Replace changes every occurrence, so "app.exe.config" becomes
            // "app.exe.loader.config", and a ".config" found elsewhere in the path is changed as
            // well.
            return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.Replace(".config", ".loader.config");
        }

        /// <summary>
        /// Turns a resource value into a reader. A Stream is read as UTF-8 with byte-order-mark
        /// detection switched off, and any other value, such as a string resource, is read from its
        /// ToString text. Disposing the returned reader also closes a wrapped stream.
        /// </summary>
        private static TextReader CreateTextReaderFromValue(object ak_Value)
        {
            Stream l_Stream = ak_Value as Stream;

            if (l_Stream != null)
            {
                return new StreamReader(l_Stream, Encoding.UTF8, false);
            }
            else
            {
                return new StringReader(ak_Value.ToString());
            }
        }

        /// <summary>
        /// Creates a loader with no event broker and no service locator. A locator has to be
        /// assigned through ServiceLocator before any component can be initialized, because
        /// Initialize throws without one.
        /// </summary>
        public k_ComponentLoader()
            : this(null, null)
        {
        }

        public k_ComponentLoader(IEventBroker ak_EventBroker, IServiceLocator ak_SvLocator)
        {
            mk_SvLocator = ak_SvLocator;
            mk_EventBroker = ak_EventBroker;
            mk_ComponentMap = new Dictionary<string, k_ComponentEntry>();
            mk_SetMap = new Dictionary<string, k_ComponentSetEntry>();
            mk_ActiveSet = new List<k_ComponentEntry>();

            // The empty well-known Null set is registered and named as the active set, so
            // ActiveSetId has a valid value before any set is activated.
            AddSet("WellKnownSet::Null");
            ms_ActiveSetId = "WellKnownSet::Null";
        }

        /// <summary>
        /// Tears down one loaded component in this order: it is deactivated while still in the
        /// active list, then removed from that list under its lock, then disposed through
        /// Uninitialize. Entries that were never loaded are skipped, and the entry stays in the
        /// component map and in every set.
        /// </summary>
        private void DeactivateComponent(k_ComponentEntry ak_ComponentEntry)
        {
            if (!ak_ComponentEntry.IsLoaded)
            {
                return;
            }

            ak_ComponentEntry.Deactivate();

            lock (mk_ActiveSet)
            {
                mk_ActiveSet.Remove(ak_ComponentEntry);
            }

            ak_ComponentEntry.Uninitialize();
        }

        /// <summary>
        /// Applies one verb to children of a set, handling component ids before subset ids. A child
        /// already present with the same id, whether a component or a subset, only has its verb
        /// changed, so its position in the step order stays. Otherwise the id is looked up and
        /// appended as a new step. An unknown id throws, and the ids handled before it stay
        /// applied.
        /// </summary>
        private void AddSetEntries(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds, e_SetVerb ae_Verb)
        {
            k_ComponentSetEntry l_ComponentSetEntry;

            if (!mk_SetMap.TryGetValue(as_SetId, out l_ComponentSetEntry))
            {
                throw new ArgumentException("Unknown set id [" + as_SetId + "] specified", "as_SetId");
            }

            if (ak_ComponentIds != null && ak_ComponentIds.Length != 0)
            {
                foreach (string id in ak_ComponentIds)
                {
                    if (!l_ComponentSetEntry.TrySetChildEntry(id, ae_Verb))
                    {
                        k_ComponentEntry l_ComponentEntry;

                        if (!mk_ComponentMap.TryGetValue(id, out l_ComponentEntry))
                        {
                            throw new ArgumentException("Unknown component id [" + id + "] specified", "ak_ComponentIds");
                        }

                        l_ComponentSetEntry.AddChildEntry(l_ComponentEntry, ae_Verb);
                    }
                }
            }

            if (ak_SetIds != null && ak_SetIds.Length != 0)
            {
                foreach (string l_Id in ak_SetIds)
                {
                    if (!l_ComponentSetEntry.TrySetChildEntry(l_Id, ae_Verb))
                    {
                        k_ComponentSetEntry l_ChildComponentSetEntry;

                        if (!mk_SetMap.TryGetValue(l_Id, out l_ChildComponentSetEntry))
                        {
                            throw new ArgumentException("Unknown subset id [" + l_Id + "] specified", "ak_SetIds");
                        }

                        l_ComponentSetEntry.AddChildEntry(l_ChildComponentSetEntry, ae_Verb);
                    }
                }
            }
        }

        /// <summary>
        /// Removes from every set each step that refers to this exact entry, repeated steps
        /// included.
        /// </summary>
        private void RemoveEntryFromAllSets(ISetEntry ak_Entry)
        {
            foreach (KeyValuePair<string, k_ComponentSetEntry> l_EntryPair in mk_SetMap)
            {
                l_EntryPair.Value.RemoveChildEntry(ak_Entry);
            }
        }

        /// <summary>
        /// Rebuilds the component map from the Component children of the Components element. Each
        /// one needs non-empty Id and Type attributes, because GetAttribute returns an empty string
        /// for a missing attribute and the entry constructor rejects that. A repeated Id makes
        /// Dictionary.Add throw.
        /// </summary>
        private void LoadComponents(XmlElement ak_Element)
        {
            mk_ComponentMap.Clear();

            foreach (XmlNode l_ComponentChildNode in ak_Element.ChildNodes)
            {
                XmlElement l_ComponentElement = l_ComponentChildNode as XmlElement;

                if (l_ComponentElement != null && l_ComponentElement.LocalName == "Component")
                {
                    // Only the first child named Arguments is kept, unparsed. It is deserialized
                    // later in k_ComponentEntry.Initialize, once the component type is known.
                    XmlElement l_ArgsElement = null;

                    foreach (XmlNode l_NodeArgs in l_ComponentElement.ChildNodes)
                    {
                        if (l_NodeArgs.LocalName == "Arguments")
                        {
                            l_ArgsElement = (XmlElement)l_NodeArgs;
                            break;
                        }
                    }

                    string ls_Id = l_ComponentElement.GetAttribute("Id");

                    k_ComponentEntry l_ComponentEntry = new k_ComponentEntry(
                        ls_Id,
                        l_ComponentElement.GetAttribute("Type"),
                        l_ArgsElement
                    );

                    mk_ComponentMap.Add(ls_Id, l_ComponentEntry);
                }
            }
        }

        /// <summary>
        /// Rebuilds the set map from the Set children of the ComponentSets element. Every reference
        /// is resolved while parsing, so a set may only name components already in the component
        /// map, subsets defined earlier in the element, or the Null set; a forward reference
        /// throws.
        /// </summary>
        private void LoadComponentSets(XmlElement ak_Element)
        {
            // Clearing the map drops the Null set too, so it is registered again and made the
            // active id. A Set element with that same id then fails as a duplicate.
            mk_SetMap.Clear();
            AddSet("WellKnownSet::Null");
            ms_ActiveSetId = "WellKnownSet::Null";

            foreach (XmlNode l_ComponentSetChildNode in ak_Element.ChildNodes)
            {
                XmlElement l_ComponentSetElement = l_ComponentSetChildNode as XmlElement;

                if (l_ComponentSetElement != null && l_ComponentSetElement.LocalName == "Set")
                {
                    string ls_Id = l_ComponentSetElement.GetAttribute("Id");
                    k_ComponentSetEntry l_Set = new k_ComponentSetEntry(ls_Id);
                    mk_SetMap.Add(ls_Id, l_Set);

                    foreach (XmlNode l_EntryModeNode in l_ComponentSetElement.ChildNodes)
                    {
                        XmlElement l_EntryModeElement = l_EntryModeNode as XmlElement;

                        if (l_EntryModeElement == null)
                        {
                            continue;
                        }

                        // Add and Remove children become steps in document order; child elements
                        // with any other name are ignored.
                        e_SetVerb le_Verb = e_SetVerb.Add;

                        if (l_EntryModeElement.LocalName == "Remove")
                        {
                            le_Verb = e_SetVerb.Remove;
                        }
                        else if (l_EntryModeElement.LocalName != "Add")
                        {
                            continue;
                        }

                        // Ids are separated by commas or semicolons and trimmed afterwards, e.g.
                        // "A; B ,C" gives A, B and C. A piece made only of spaces, as in "A, ,B",
                        // survives RemoveEmptyEntries, trims to an empty id and then fails the
                        // lookup. A missing attribute yields no ids.
                        string[] lk_Componens = l_EntryModeElement.GetAttribute("Components").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int li_ComponentIndex = 0; li_ComponentIndex < lk_Componens.Length; li_ComponentIndex++)
                        {
                            lk_Componens[li_ComponentIndex] = lk_Componens[li_ComponentIndex].Trim(new char[] { ' ', '\t' });
                        }

                        foreach (string ls_ComponentId in lk_Componens)
                        {
                            k_ComponentEntry l_Entry;

                            if (!mk_ComponentMap.TryGetValue(ls_ComponentId, out l_Entry))
                            {
                                throw new ArgumentException("Unknown component id [" + ls_ComponentId + "] in set specified");
                            }

                            l_Set.AddChildEntry(l_Entry, le_Verb);
                        }

                        string[] lk_Sets = l_EntryModeElement.GetAttribute("Sets").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int li_SetIndex = 0; li_SetIndex < lk_Sets.Length; li_SetIndex++)
                        {
                            lk_Sets[li_SetIndex] = lk_Sets[li_SetIndex].Trim(new char[] { ' ', '\t' });
                        }

                        foreach (string ls_SetId in lk_Sets)
                        {
                            k_ComponentSetEntry l_SetEntry;

                            if (!mk_SetMap.TryGetValue(ls_SetId, out l_SetEntry))
                            {
                                throw new ArgumentException("Unknown subset id [" + ls_SetId + "] in set specified");
                            }

                            l_Set.AddChildEntry(l_SetEntry, le_Verb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current component set id
        /// </summary>
        public string ActiveSetId
        {
            get
            {
                // Reads WellKnownSet::Undefined while ActivateSet is switching sets, and keeps
                // that value if an uncaught exception ends that call.
                return ms_ActiveSetId;
            }
        }

        /// <summary>
        /// Gets the list of components in the active set
        /// </summary>
        public IComponent[] ActiveComponents
        {
            get
            {
                // The copy is made under the same lock that guards every change to the active
                // list, so callers get a snapshot they can enumerate while the list changes.
                lock (mk_ActiveSet)
                {   
                    IComponent[] lk_Result = new IComponent[mk_ActiveSet.Count];

                    int li_Index = 0;

                    foreach (k_ComponentEntry l_ComponentEntry in mk_ActiveSet)
                    {
                        lk_Result[li_Index] = l_ComponentEntry.Component;
                        li_Index++;
                    }

                    return lk_Result;
                }
            }
        }

        public IServiceLocator ServiceLocator
        {
            get
            {
                // The locator is read at each Initialize call, so a new value applies only to
                // components initialized after it is set.
                return mk_SvLocator;
            }
            set
            {
                mk_SvLocator = value;
            }
        }

        /// <summary>
        /// Obtains set components form setId.
        /// </summary>
        /// <param name="as_SetId">The represents the set which contains components.</param>
        public IComponent[] GetActiveComponents(string as_SetId, bool ab_Recursive)
        {
            k_ComponentSetEntry l_ActiveSet;

            if (!mk_SetMap.TryGetValue(as_SetId, out l_ActiveSet))
            {
                throw new ArgumentException("Unknown set id [" + as_SetId + "] specified", "as_SetId");
            }

            // Recursive mode flattens subsets through Unfold; otherwise only the set's own
            // component steps count, and subset steps are ignored.
            IEnumerable<k_ComponentEntry> lk_ComponentsEnum;

            if (ab_Recursive)
            {
                lk_ComponentsEnum = l_ActiveSet.Unfold();
            }
            else
            {
                lk_ComponentsEnum = l_ActiveSet.ComponentEntries;
            }

            List<IComponent> lk_Components = new List<IComponent>();

            // Membership comes from the set definition, not from the active list. An entry is
            // returned only while it is initialized, so definitions never initialized are skipped.
            foreach (k_ComponentEntry l_ComponentEntry in lk_ComponentsEnum)
            {
                if (l_ComponentEntry.IsInitialized)
                {
                    lk_Components.Add(l_ComponentEntry.Component);
                }
            }

            return lk_Components.ToArray();
        }

        /// <summary>
        /// Loads component loader configuration from XmlElement
        /// </summary>
        /// <param name="ak_XmlElement">XmlElement to get data from</param>
        public void LoadConfiguration(XmlElement ak_XmlElement)
        {
            // The root element must match both this local name and the loader namespace; any other
            // element is rejected. Children are handled in document order, so Components has to
            // come before ComponentSets for the set lookups to find their components. Unknown
            // children are ignored.
            if (ak_XmlElement.LocalName != "Loader.config" || ak_XmlElement.NamespaceURI != "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")
            {
                throw new ArgumentException("ak_XmlElement");
            }    

            foreach (XmlNode l_ChildNode in ak_XmlElement.ChildNodes)
            {
                XmlElement l_ChildElement = l_ChildNode as XmlElement;

                if (l_ChildElement != null)
                {
                    switch (l_ChildElement.LocalName)
                    {
                        case "Components":
                            LoadComponents(l_ChildElement);
                            break;

                        case "ComponentSets":
                            LoadComponentSets(l_ChildElement);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads component loader configuration from System.IO.Stream
        /// </summary>
        /// <param name="ak_Stream">System.IO.Stream that contains PCF in use</param>
        public void LoadConfiguration(Stream ak_Stream)
        {
            XmlDocument l_XmlConfiguration = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            l_XmlConfiguration.XmlResolver = null;
            l_XmlConfiguration.Load(ak_Stream);
            LoadConfiguration(l_XmlConfiguration.DocumentElement);
        }
        
        /// <summary>
        /// Loads component loader configuration from System.IO.TextReader
        /// </summary>
        /// <param name="ak_TextReader">System.IO.TextReader that contains PCF in use</param>
        public void LoadConfiguration(TextReader ak_TextReader)
        {
            XmlDocument l_XmlConfiguration = new XmlDocument();
            l_XmlConfiguration.XmlResolver = null;
            l_XmlConfiguration.Load(ak_TextReader);
            LoadConfiguration(l_XmlConfiguration.DocumentElement);
        }
        
        /// <summary>
        /// Loads component loader configuration from a file
        /// </summary>
        /// <param name="as_FilePath">The value representing file location to load configuration from</param>
        public void LoadConfiguration(string as_FilePath)
        {
            XmlDocument l_XmlDocument = new XmlDocument();
            l_XmlDocument.XmlResolver = null;
            l_XmlDocument.Load(as_FilePath);
            LoadConfiguration(l_XmlDocument.DocumentElement);
        }

        /// <summary>
        /// Loads component loader configuration from the assembly resources
        /// </summary>
        /// <param name="ak_Assembly">The assembly that holds the resource</param>
        /// <param name="as_BaseName">The root name of the resource</param>
        /// <param name="as_ResourceName">The key that identifies the resource</param>
        public void LoadConfigurationFromResource(Assembly ak_Assembly, string as_BaseName, string as_ResourceName)
        {
            // The object is looked up by key under the given base name. A missing key yields null,
            // which is turned into an error naming the resource and the assembly.
            ResourceManager l_ResourceManager = new ResourceManager(as_BaseName, ak_Assembly);
            object l_Value = l_ResourceManager.GetObject(as_ResourceName);

            if (l_Value == null)
            {
                throw new InvalidOperationException("Loader configuration: no resource '" + as_BaseName + "." + as_ResourceName + "' was found in assembly '" + ak_Assembly.FullName + "'");
            }

            using (TextReader l_TextReader = CreateTextReaderFromValue(l_Value))
            {
                LoadConfiguration(l_TextReader);
            }
        }

        /// <summary>
        /// Adds an empty set to the set pool
        /// </summary>
        /// <param name="as_SetId">The id for newly created empty set</param>
        public void AddSet(string as_SetId)
        {
            // A duplicate id makes Dictionary.Add throw ArgumentException, and that includes
            // adding the Null set again.
            mk_SetMap.Add(as_SetId, new k_ComponentSetEntry(as_SetId));
        }

        /// <summary>
        /// Deletes a set from component containers
        /// </summary>
        /// <param name="as_SetId">The id of the set to delete</param>
        public void DeleteSet(string as_SetId)
        {
            k_ComponentSetEntry l_ComponentSetEntry;
            
            if (!mk_SetMap.TryGetValue(as_SetId, out l_ComponentSetEntry))
            {
                return;
            }

            // References to the set are removed from all other sets first, so later Unfold calls
            // on parent sets no longer reach it. An unknown id is ignored, and the components
            // themselves are not touched.
            RemoveEntryFromAllSets(l_ComponentSetEntry);            
            mk_SetMap.Remove(as_SetId);
        }
        
        /// <summary>
        /// Deletes all components in a set
        /// </summary>
        /// <param name="as_SetId">The set id to delete components from</param>
        public void DeleteAllFromSet(string as_SetId)
        {
            k_ComponentSetEntry l_ComponentSetEntry;

            if (!mk_SetMap.TryGetValue(as_SetId, out l_ComponentSetEntry))
            {
                return;
            }

            // ComponentEntries applies the set's own Add and Remove steps, so only components the
            // set includes directly are deleted; components reached through subsets stay. Each one
            // is torn down, unlinked from every set and dropped from the map, while the set itself
            // remains.
            foreach (k_ComponentEntry l_ComponentEntry in l_ComponentSetEntry.ComponentEntries)
            {
                DeactivateComponent(l_ComponentEntry);
                RemoveEntryFromAllSets(l_ComponentEntry);
                mk_ComponentMap.Remove(l_ComponentEntry.Id);
            }
        }

        /// <summary>
        /// Add specified set and components to the set
        /// </summary>
        /// <param name="as_SetId">identifier of the set to which add another set or components</param>
        /// <param name="ak_ComponentIds">the array of identifiers of components to add</param>
        /// <param name="ak_SetIds">the array of identifiers of subsets to add</param>
        public void AddToSet(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds)
        {
            AddSetEntries(as_SetId, ak_ComponentIds, ak_SetIds, e_SetVerb.Add);
        }

        /// <summary>
        /// Exclude specified set and components from current set
        /// </summary>
        /// <param name="as_SetId">identifier of the set to which exclude another set or components</param>
        /// <param name="ak_ComponentIds">the array of identifiers of components to exclude</param>
        /// <param name="ak_SetIds">the array of identifiers of subsets to exclude</param>
        public void ExcludeFromSet(string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds)
        {
            // An id already among the set's children is switched to a Remove step at its existing
            // position. Otherwise a new Remove step is appended, and when the set is unfolded it
            // drops the component from whatever earlier steps added it, for example through a
            // subset.
            AddSetEntries(as_SetId, ak_ComponentIds, ak_SetIds, e_SetVerb.Remove);
        }
        
        /// <summary>
        /// Adds the specified component to the given set
        /// </summary>
        /// <param name="as_SetId">identifier of the set to which add the component</param>
        /// <param name="as_ComponentId">identifier of the component to add</param>
        public void AddComponentToSet(string as_SetId, string as_ComponentId)
        {
            AddSetEntries(as_SetId, new string[] { as_ComponentId }, null, e_SetVerb.Add);
        }

        /// <summary>
        /// Adds the specified set as a subset of the given set
        /// </summary>
        /// <param name="as_SetId">The identifier of the set to add a subset to</param>
        /// <param name="as_SetIdToAdd">The identifier of the subset to add</param>
        public void AddSetToSet(string as_SetId, string as_SetIdToAdd)
        {
            AddSetEntries(as_SetId, null, new string[] { as_SetIdToAdd }, e_SetVerb.Add);
        }

        /// <summary>
        /// Removes a component from a set
        /// </summary>
        /// <param name="as_SetId">The identifier of the set to remove a component from</param>
        /// <param name="as_ComponentId">The identifier of the component to remove</param>
        public void ExcludeComponentFromSet(string as_SetId, string as_ComponentId)
        {
            AddSetEntries(as_SetId, new string[] { as_ComponentId }, null, e_SetVerb.Remove);
        }

        /// <summary>
        /// Removes a set from another set
        /// </summary>
        /// <param name="as_SetId">The identifier of the set to remove a subset from</param>
        /// <param name="as_SetIdToRemove">The identifier of the subset to remove</param>
        public void ExcludeSetFromSet(string as_SetId, string as_SetIdToRemove)
        {
            AddSetEntries(as_SetId, null, new string[] { as_SetIdToRemove }, e_SetVerb.Remove);
        }

        /// <summary>
        /// Changes active components set
        /// </summary>
        /// <param name="as_SetId">Id of set to set active</param>
        public void ActivateSet(string as_SetId)
        {
            k_ComponentSetEntry k_ComponentSet;
            
            if (!mk_SetMap.TryGetValue(as_SetId, out k_ComponentSet))
            {
                throw new ArgumentException("Unknown set id [" + as_SetId + "] specified", "as_SetId");
            }

            // The target list is the flattened set in step order, without duplicates.
            List<k_ComponentEntry> lk_NewSet = new List<k_ComponentEntry>(k_ComponentSet.Unfold());

            k_ComponentEntry[] lk_ScratchActiveSet;

            lock (mk_ActiveSet)
            {
                lk_ScratchActiveSet = mk_ActiveSet.ToArray();   
            }

            // IsMarked serves as a scratch flag here. It is first cleared on every currently
            // active entry and then set on every entry of the target set.
            foreach (k_ComponentEntry l_ComponentEntry in lk_ScratchActiveSet)
            {
                l_ComponentEntry.IsMarked = false;
            }

            foreach (k_ComponentEntry l_ComponentEntry in lk_NewSet)
            {
                l_ComponentEntry.IsMarked = true;
            }

            List<k_ComponentEntry> lk_ToRemove = new List<k_ComponentEntry>();

            // An active entry that is still marked is in both lists, and clearing its mark leaves
            // it running untouched; an unmarked one is no longer wanted. Example: with A and B
            // active and a target of B and C, A goes to the removal list, B keeps running, and
            // only C stays marked for loading.
            foreach (k_ComponentEntry l_ComponentEntry in lk_ScratchActiveSet)
            {
                if (l_ComponentEntry.IsMarked)
                {
                    l_ComponentEntry.IsMarked = false;
                }
                else
                {
                    lk_ToRemove.Add(l_ComponentEntry);
                }
            }

            // The id reads as undefined while the switch is in progress. If Deactivate or Load
            // throws below, the exception leaves this method and the id stays undefined.
            ms_ActiveSetId = "WellKnownSet::Undefined";

            // Teardown runs backwards through the removal list, and every unwanted component is
            // deactivated before any of them is removed and disposed.
            for (int li_Index = lk_ToRemove.Count; li_Index > 0; li_Index--)
            {
                lk_ToRemove[li_Index - 1].Deactivate();
            }

            for (int li_Index = lk_ToRemove.Count; li_Index > 0; li_Index--)
            {
                lock (mk_ActiveSet)
                {
                    mk_ActiveSet.Remove(lk_ToRemove[li_Index - 1]);
                }

                lk_ToRemove[li_Index - 1].Uninitialize();
            }
            
            // Every new component is created before any of them is initialized.
            foreach (k_ComponentEntry l_ComponentEntry in lk_NewSet)
            {
                if (l_ComponentEntry.IsMarked)
                {
                    l_ComponentEntry.Load();
                }
            }

            List<Exception> lk_Exceptions = new List<Exception>();

            // Initialization runs in target order. On a failure the exception is recorded and
            // traced, and the entry is taken out of the target list. The index is stepped back so
            // the next entry is not skipped, and the half-built component is disposed. The
            // remaining entries still get initialized.
            for (int li_Index = 0; li_Index < lk_NewSet.Count; li_Index++)
            {
                k_ComponentEntry l_ComponentEntry = lk_NewSet[li_Index];

                try
                {
                    if (l_ComponentEntry.IsMarked)
                    {
                        l_ComponentEntry.Initialize(mk_SvLocator);
                        l_ComponentEntry.IsMarked = false;

                        lock (mk_ActiveSet)
                        {
                            mk_ActiveSet.Add(l_ComponentEntry);
                        }
                    }
                }
                catch (Exception l_Exception)
                {
                    lk_Exceptions.Add(l_Exception);                    
                    
                    lk_NewSet.RemoveAt(li_Index);
                    li_Index--;

                    try
                    {   
                        l_ComponentEntry.Uninitialize();
                    }
                    catch (Exception l_InnerException)
                    {
                        lk_Exceptions.Add(l_InnerException);                        
                    }

                    System.Diagnostics.Trace.TraceError(l_Exception.ToString());
                }
            }

            // The new id is stored before activation, even when some components failed to
            // initialize.
            ms_ActiveSetId = as_SetId;

            // Activation walks a snapshot of the whole active list. Components kept from the
            // previous set are included, but only those not yet active are activated. One that
            // still reports being active after a failed Activate is deactivated again.
            foreach (IComponent l_Component in ActiveComponents)
            {
                IActivatable l_Activatable = l_Component as IActivatable;

                if (l_Activatable != null)
                {
                    try
                    {
                        if (!l_Activatable.IsActive)
                        {   
                            l_Activatable.Activate();
                        }
                    }
                    catch (Exception l_Exception)
                    {   
                        lk_Exceptions.Add(l_Exception);

                        if (l_Activatable.IsActive)
                        {
                            try
                            {
                                l_Activatable.Deactivate();
                            }
                            catch (Exception l_InnerException)
                            {
                                lk_Exceptions.Add(l_InnerException);
                            }
                        }
                    }
                }
            }

            // The collected failures are thrown together only after every step has run. The
            // numbered message holds each exception's text, and the ActivateSet event is not fired
            // in that case.
            if (lk_Exceptions.Count != 0)
            {
                StringBuilder l_StringBuilder = new StringBuilder();
                l_StringBuilder.AppendLine(String.Format("Exceptions were thrown during activation of set \"{0}\":", as_SetId));

                int li_ExceptionIndex = 1;
                
                foreach (Exception l_Exception in lk_Exceptions)
                {
                    l_StringBuilder.AppendLine(li_ExceptionIndex + ") " + l_Exception.ToString());
                    l_StringBuilder.AppendLine();
                    li_ExceptionIndex++;
                }

                throw new k_ComponentLoaderException(l_StringBuilder.ToString(), lk_Exceptions);
            }

            if (mk_EventBroker != null)
            {
                mk_EventBroker.FireEvent(ActivateSetEventName, this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds a component to the components map
        /// </summary>
        /// <param name="as_ComponentId">The instance id of a component to add</param>
        /// <param name="ak_Type">A type of the component to add</param>
        /// <param name="ak_Arguments">The initialization argument to be passed to the component</param>
        public void AddComponent(string as_ComponentId, Type ak_Type, object ak_Arguments)
        {
            // The type is stored as a Type, so no name lookup is needed later, and a repeated id
            // makes Dictionary.Add throw. The new component belongs to no set.
            mk_ComponentMap.Add(as_ComponentId, new k_ComponentEntry(as_ComponentId, ak_Type, ak_Arguments));
        }

        /// <summary>
        /// Deletes a component from components containers
        /// </summary>
        /// <param name="as_ComponentId">Instance id of the component to delete</param>
        public void DeleteComponent(string as_ComponentId)
        {
            k_ComponentEntry l_ComponentEntry;
            
            if (!mk_ComponentMap.TryGetValue(as_ComponentId, out l_ComponentEntry))
            {
                return;
            }

            // The component is deactivated and disposed before it is unlinked from the sets and
            // the map. An unknown id is ignored.
            DeactivateComponent(l_ComponentEntry);
            RemoveEntryFromAllSets(l_ComponentEntry);
            mk_ComponentMap.Remove(as_ComponentId);
        }

        /// <summary>
        /// Adds and actives a component to the components map
        /// </summary>
        /// <param name="as_ComponentId">The instance id of a component to add</param>
        /// <param name="ak_Type">A type of the component to add</param>
        /// <param name="ak_Arguments">The initialization argument to be passed to the component</param>
        public void AddAndActivateComponent(string as_ComponentId, Type ak_Type, object ak_Arguments)
        {
            AddComponent(as_ComponentId, ak_Type, ak_Arguments);
            // ActivateComponent throws if the locator is missing or initialization fails, and the
            // new definition then stays registered.
            ActivateComponent(as_ComponentId);
        }

        /// <summary>
        /// Activates a component, if it's not loaded, using the current instance of Service Locator
        /// </summary>
        /// <param name="as_ComponentId">The id of the component to be activated</param>
        public bool ActivateComponent(string as_ComponentId)
        {
            k_ComponentEntry l_ComponentEntry;

            if (!mk_ComponentMap.TryGetValue(as_ComponentId, out l_ComponentEntry))
            {
                throw new ArgumentException("Unknown component id [" + as_ComponentId + "] specified", "as_ComponentId");
            }

            // Returns false without changes when the entry already has an instance, whatever its
            // initialized or active state.
            if (l_ComponentEntry.IsLoaded)
            {
                return false;
            }

            try
            {
                // Initialize creates the instance if needed. On failure the instance is disposed
                // and dropped before the exception is rethrown, so a retry starts from scratch.
                l_ComponentEntry.Initialize(mk_SvLocator);
            }
            catch
            {
                l_ComponentEntry.Uninitialize();
                throw;
            }

            IActivatable l_Activatable = l_ComponentEntry.Component as IActivatable;

            if (l_Activatable != null)
            {
                if (!l_Activatable.IsActive)
                {
                    l_Activatable.Activate();
                }
            }

            // The entry is added only if absent. It joins the active list without changing
            // ActiveSetId or any set, so a later ActivateSet removes it unless the target set
            // includes it.
            lock (mk_ActiveSet)
            {
                if (!mk_ActiveSet.Contains(l_ComponentEntry))
                {
                    mk_ActiveSet.Add(l_ComponentEntry);
                }
            }

            return true;
        }

        /// <summary>
        /// Deactivates a component
        /// </summary>
        /// <param name="as_ComponentId">The id of the component to be deactivated</param>
        public void DeactivateComponent(string as_ComponentId)
        {
            k_ComponentEntry l_ComponentEntry;

            if (!mk_ComponentMap.TryGetValue(as_ComponentId, out l_ComponentEntry))
            {
                throw new ArgumentException("Unknown component id [" + as_ComponentId + "] specified", "as_ComponentId");
            }

            // Unlike DeleteComponent, this overload throws for an unknown id.
            DeactivateComponent(l_ComponentEntry);
        }

        /// <summary>
        /// Wraps one component definition: its id, type and arguments, plus the instance once
        /// created. Loaded means an instance exists. Initialized is a separate flag, set only after
        /// the component's own Initialize returns, and Marked is scratch state used by ActivateSet.
        /// </summary>
        private class k_ComponentEntry : ISetEntry
        {
            private readonly string ms_Id;
            private readonly object mk_Arguments;

            private IComponent mk_Component;
            private e_EntryState me_State;

            /// <summary>
            /// Holds either a type name string or a resolved Type; ComponentType replaces the name
            /// with the Type on first use.
            /// </summary>
            private object mk_ComponentType;

            public k_ComponentEntry(string as_Id, string as_ComponentType, object ak_Arguments)
            {
                if (String.IsNullOrEmpty(as_Id))
                {
                    throw new ArgumentNullException("as_Id");
                }
                else if (String.IsNullOrEmpty(as_ComponentType))
                {
                    throw new ArgumentNullException("as_ComponentType");
                }
                                
                ms_Id = as_Id;
                mk_ComponentType = as_ComponentType;
                mk_Arguments = ak_Arguments;
            }

            public k_ComponentEntry(string as_Id, Type ak_ComponentType, object ak_Arguments)
            {
                if (String.IsNullOrEmpty(as_Id))
                {
                    throw new ArgumentNullException("as_Id");
                }
                else if (ak_ComponentType == null)
                {
                    throw new ArgumentNullException("ak_ComponentType");
                }

                ms_Id = as_Id;
                mk_ComponentType = ak_ComponentType;
                mk_Arguments = ak_Arguments;
            }

            public IComponent Component
            {
                get
                {
                    return mk_Component;
                }
            }

            public Type ComponentType
            {
                get
                {
                    Type l_Type = mk_ComponentType as Type;

                    if (l_Type == null)
                    {
                        // With throwOnError set, an unresolvable name throws here. A bad Type
                        // attribute therefore surfaces at the first Load, not when the
                        // configuration is read.
                        mk_ComponentType = l_Type = Type.GetType((string)mk_ComponentType, true);
                    }

                    return l_Type;
                }
            }

            public bool IsInitialized
            {
                get
                {
                    return (me_State & e_EntryState.Initialized) == e_EntryState.Initialized;
                }
            }

            public bool IsMarked
            {
                get
                {
                    return (me_State & e_EntryState.Marked) == e_EntryState.Marked;
                }
                set
                {
                    if (value)
                    {
                        me_State |= e_EntryState.Marked;
                    }
                    else
                    {
                        me_State &= ~e_EntryState.Marked;
                    }
                }
            }

            public bool IsLoaded
            {
                get
                {
                    return mk_Component != null;
                }
            }

            public void Load()
            {
                if (mk_Component == null)
                {
                    // The type needs a parameterless constructor and must implement IComponent, or
                    // the creation or the cast throws.
                    mk_Component = (IComponent)Activator.CreateInstance(ComponentType);
                }
            }

            public void Initialize(IServiceLocator ak_ServiceLocator)
            {
                if (ak_ServiceLocator == null)
                {
                    throw new ArgumentNullException("Service locator missing. Cannot initialize components without service locator.");
                }
                
                // A second call returns early, so the arguments are deserialized and passed only
                // once per instance.
                if (IsInitialized)
                {
                    return;
                }

                this.Load();

                // XML arguments are deserialized only when the component carries
                // ComponentConfigurationTypeAttribute. Otherwise the raw XmlElement, or the object
                // given to AddComponent, is passed unchanged, and null is passed when there were
                // no arguments.
                XmlElement l_XmlArgs = mk_Arguments as XmlElement;
                object l_Arguments = mk_Arguments;

                if (l_XmlArgs != null)
                {
                    Type l_ArgType = null;

                    // The TypeDescriptor attributes of the instance are searched, and the first
                    // configuration type attribute found is used.
                    foreach (Attribute l_Attribute in TypeDescriptor.GetAttributes(mk_Component, true))
                    {
                        ComponentConfigurationTypeAttribute l_ConfigurationTypeAttribute = l_Attribute as ComponentConfigurationTypeAttribute;

                        if (l_ConfigurationTypeAttribute != null)
                        {
                            l_ArgType = l_ConfigurationTypeAttribute.Type;
                            break;
                        }
                    }

                    if (l_ArgType != null)
                    {
                        XmlSerializer xmlSer = new XmlSerializer(l_ArgType);

                        using (XmlNodeReader l_ArgReader = new XmlNodeReader(l_XmlArgs))
                        {
                            l_Arguments = xmlSer.Deserialize(l_ArgReader);
                        }
                    }
                }

                mk_Component.Initialize(ak_ServiceLocator, l_Arguments);
                // The flag is set only after the component accepts its arguments, so a throwing
                // Initialize leaves the entry loaded but not initialized.
                me_State |= e_EntryState.Initialized;
            }

            /// <summary>
            /// Disposes and drops the instance and clears Initialized, which returns the entry to
            /// the unloaded state; Marked is left as it is.
            /// </summary>
            public void Uninitialize()
            {
                if (mk_Component == null)
                {
                    return;
                }

                mk_Component.Dispose();
                mk_Component = null;
                me_State &= ~e_EntryState.Initialized;
            }

            public void Activate()
            {
                IActivatable l_Activatable = mk_Component as IActivatable;

                if (l_Activatable != null && !l_Activatable.IsActive)
                {
                    l_Activatable.Activate();
                }
            }

            /// <summary>
            /// Only components that implement IActivatable and report being active are deactivated;
            /// others are left alone.
            /// </summary>
            public void Deactivate()
            {
                IActivatable l_Activatable = mk_Component as IActivatable;

                if (l_Activatable != null && l_Activatable.IsActive)
                {
                    l_Activatable.Deactivate();
                }
            }

            public string Id
            {
                get
                {
                    return ms_Id;
                }
            }

            /// <summary>
            /// A single component unfolds to itself, which lets sets treat components and subsets
            /// alike.
            /// </summary>
            public IEnumerable<k_ComponentEntry> Unfold()
            {
                return new k_ComponentEntry[] { this };
            }
        }

        /// <summary>
        /// A named, ordered list of Add or Remove steps over components and subsets. The same child
        /// may appear in several steps, and later steps override earlier ones.
        /// </summary>
        private class k_ComponentSetEntry : ISetEntry
        {
            private struct r_Entry
            {
                public r_Entry(e_SetVerb ae_Verb, ISetEntry ak_Entry)
                {
                    this.me_Verb = ae_Verb;
                    this.mk_Entry = ak_Entry;
                }

                public readonly e_SetVerb me_Verb;
                public readonly ISetEntry mk_Entry;
            }

            private readonly string ms_Id;
            private readonly List<r_Entry> mk_EntryList;

            public k_ComponentSetEntry(string as_Id)
            {
                ms_Id = as_Id;
                mk_EntryList = new List<r_Entry>();
            }

            /// <summary>
            /// Evaluates only the direct component steps, in order, and ignores subsets. For
            /// example, Add A, Add B, Remove A gives B.
            /// </summary>
            public IEnumerable<k_ComponentEntry> ComponentEntries
            {
                get
                {
                    List<k_ComponentEntry> lk_Entries = new List<k_ComponentEntry>(mk_EntryList.Count);

                    foreach (r_Entry l_Entry in mk_EntryList)
                    {
                        k_ComponentEntry l_ComponentEntry = l_Entry.mk_Entry as k_ComponentEntry;

                        if (l_ComponentEntry != null)
                        {
                            switch (l_Entry.me_Verb)
                            {
                                case e_SetVerb.Add:
                                    if (!lk_Entries.Contains(l_ComponentEntry))
                                    {
                                        lk_Entries.Add(l_ComponentEntry);
                                    }
                                    break;

                                case e_SetVerb.Remove:
                                    lk_Entries.Remove(l_ComponentEntry);
                                    break;
                            }
                        }
                    }

                    return lk_Entries;
                }
            }

            public string Id
            {
                get
                {
                    return ms_Id;
                }
            }

            /// <summary>
            /// Evaluates all steps in order and expands subsets recursively at the time of the
            /// call. Example: Add A, Add subset T holding B and C, Remove B gives A and C.
            /// </summary>
            public IEnumerable<k_ComponentEntry> Unfold()
            {
                List<k_ComponentEntry> lk_Entries = new List<k_ComponentEntry>();

                foreach (r_Entry l_Entry in mk_EntryList)
                {
                    if (l_Entry.me_Verb == e_SetVerb.Add)
                    {
                        foreach (k_ComponentEntry l_Component in l_Entry.mk_Entry.Unfold())
                        {
                            if (!lk_Entries.Contains(l_Component))
                            {
                                lk_Entries.Add(l_Component);
                            }
                        }
                    }
                    else
                    {
                        foreach (k_ComponentEntry l_Component in l_Entry.mk_Entry.Unfold())
                        {
                            lk_Entries.Remove(l_Component);
                        }
                    }
                }

                return lk_Entries;
            }

            public void AddChildEntry(ISetEntry ak_SetEntry, e_SetVerb ae_Verb)
            {
                mk_EntryList.Add(new r_Entry(ae_Verb, ak_SetEntry));
            }

            /// <summary>
            /// Compares by reference and steps the index back after each removal, so adjacent
            /// duplicates are all removed.
            /// </summary>
            public void RemoveChildEntry(ISetEntry ak_SetEntry)
            {
                for (int li_EntryIndex = 0; li_EntryIndex < mk_EntryList.Count; li_EntryIndex++)
                {
                    if (mk_EntryList[li_EntryIndex].mk_Entry == ak_SetEntry)
                    {
                        mk_EntryList.RemoveAt(li_EntryIndex);
                        li_EntryIndex--;
                    }
                }
            }

            /// <summary>
            /// Finds the first step whose child has this id, among components and subsets alike,
            /// and changes its verb in place. Since r_Entry has readonly fields, a new value is
            /// written back. Returns false when no step matches.
            /// </summary>
            public bool TrySetChildEntry(string as_Id, e_SetVerb ae_Verb)
            {
                int li_Index = mk_EntryList.FindIndex(delegate(r_Entry ar_Entry)
                {
                    return ar_Entry.mk_Entry.Id == as_Id;
                });

                if (li_Index == -1)
                {
                    return false;
                }

                mk_EntryList[li_Index] = new r_Entry(ae_Verb, mk_EntryList[li_Index].mk_Entry);

                return true;
            }
            
            public void ClearEnries()
            {
                mk_EntryList.Clear();
            }
        }

        /// <summary>
        /// Bit flags, so an entry can be initialized and marked at the same time.
        /// </summary>
        [Flags]
        private enum e_EntryState : byte
        {
            Null = 0x0,
            Initialized = 0x1,
            Marked = 0x2,
        }

        private enum e_SetVerb : byte
        {
            Add = 0x0,
            Remove = 0x1,
        }

        /// <summary>
        /// Shared by components and sets, so set steps can hold either kind and flatten both
        /// through Unfold.
        /// </summary>
        private interface ISetEntry
        {
            string Id { get; }
            IEnumerable<k_ComponentEntry> Unfold();
        }
        /// <summary>
        /// Event name passed to the event broker after an ActivateSet call that collected no
        /// failures.
        /// </summary>
        public const string ActivateSetEventName = "ActivateSet";

        private IServiceLocator mk_SvLocator;
        private IEventBroker mk_EventBroker;
        private readonly Dictionary<string, k_ComponentEntry> mk_ComponentMap;
        private readonly Dictionary<string, k_ComponentSetEntry> mk_SetMap;
        /// <summary>
        /// Entries initialized through ActivateSet or ActivateComponent. Every access is guarded by
        /// locking the list itself.
        /// </summary>
        private List<k_ComponentEntry> mk_ActiveSet;
        private string ms_ActiveSetId;
    }

    /// <summary>
    /// Carries every failure from one ActivateSet call. The first failure becomes InnerException,
    /// which is null for an empty list.
    /// </summary>
    public class k_ComponentLoaderException : Exception
    {
        public readonly IEnumerable<Exception> ExceptionList;

        public k_ComponentLoaderException(string as_Message, IEnumerable<Exception> ak_ExceptionList) : base(as_Message, ak_ExceptionList.FirstOrDefault())
        {
            ExceptionList = ak_ExceptionList;
        }

        /// <summary>
        /// Appends each exception's full text after the message, one per line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder l_StringBuilder = new StringBuilder();

            l_StringBuilder.Append(Message);
            l_StringBuilder.Append("\n");

            foreach (Exception l_Exception in ExceptionList)
            {
                l_StringBuilder.Append(l_Exception.ToString());
                l_StringBuilder.Append("\n");
            }

            return l_StringBuilder.ToString();
        }
    }
}
