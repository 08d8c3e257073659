using System;
using System.Collections.Generic;
using System.Linq;
using LinqExtensions;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Maps each source tag to the tags that take scaling values from it. tempList holds the same
    /// links by display name, so they can be rebuilt once the Tag objects exist.
    /// </summary>
    public class InheritanceManager
    {

        // Defines why certain tags should be defined based on other tags
        private Dictionary<Tag, List<Tag>> linkedList;

        private List<Tag> referencedTags;

        private Dictionary<string, List<string>> tempList;

        // Constuctor
        public InheritanceManager()
        {
            linkedList = new Dictionary<Tag, List<Tag>>();
            tempList = new Dictionary<string, List<string>>();
            referencedTags = new List<Tag>();
        }

        /// <summary>
        /// Add inheritance item to the inheritance manager
        /// </summary>
        /// <param name="source">The first tag in the relationship</param>
        /// <param name="inheritor">The descendant sharing all of the same parameters</param>
        public void addinheritance(Tag source, Tag inheritor)
        {
            // Check for collisions and combos
            List<Tag> children = new List<Tag>();

            // The existing list is taken out and re-added under the same key, so repeated calls
            // append children rather than replace them. An inheritor added twice is stored twice.
            if (linkedList.ContainsKey(source))
            {
                children = linkedList[source];
                linkedList.Remove(source);
            }

            children.Add(inheritor);

            linkedList.Add(source, children);
            
        }

        /// <summary>
        /// Add inheritance items to the inheritance manager
        /// </summary>
        /// <param name="source">The first tag in the relationship</param>
        /// <param name="descendants">All of the descendants in the relationship</param>
        public void addinheritance(Tag source, List<Tag> descendants)
        {
            // Check for collisions and combos
            List<Tag> children = new List<Tag>();

            // Appends like the single-tag overload. A null descendants list throws at the foreach.
            if (linkedList.ContainsKey(source))
            {
                children = linkedList[source];
                linkedList.Remove(source);
            }

            foreach (Tag childTag in descendants)
            {
                children.Add(childTag);
            }

            linkedList.Add(source, children);
        }

        /// <summary>
        /// Remove inheritance items to the inheritance manager
        /// </summary>
        /// <param name="source">The first tag in the relationship</param>
        /// <param name="inheritor">The descendant in the relationship</param>
        public void removeinheritance(Tag source, Tag inheritor)
        {
            if (linkedList.ContainsKey(source) == true)
            {
                if (linkedList[source].Contains(inheritor))
                {
                    // List.Remove drops only the first match, so a child added twice stays linked
                    // once.
                    linkedList[source].Remove(inheritor);
                }

                // A source with no children left is dropped, so checkInheritanceSize counts only
                // sources that still have children.
                if (linkedList[source].Count == 0)
                {
                    linkedList.Remove(source);
                }
               
            }
        }

        /// <summary>
        /// Push a tags values to all of its attached children
        /// </summary>
        /// <param name="source">The first tag in the relationship</param>
        public void applyInheritance(Tag source)
        {
            // Get all the children in the linked list, update their tags
            if (linkedList.ContainsKey(source))
            {
                // A child takes a field only when its thingsToInherit entry for that field names
                // this source. One child can therefore take each field from a different source.
                foreach (Tag child in linkedList[source])
                {
                    // Check for collisions
                    if (child.thingsToInherit.ContainsKey("dataTo"))
                    {
                        if (child.thingsToInherit["dataTo"] == source.DisplayName)
                        {
                            child.dataTo = source.dataTo;
                        }
                    }

                    // Check for collisions
                    if (child.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        if (child.thingsToInherit["dataFrom"] == source.DisplayName)
                        {
                            child.dataFrom = source.dataFrom;
                        }
                    }

                    // Check for collisions
                    if (child.thingsToInherit.ContainsKey("displayTo"))
                    {
                        if (child.thingsToInherit["displayTo"] == source.DisplayName)
                        {
                            child.displayTo = source.displayTo;
                        }
                    }

                    // Check for collisions
                    if (child.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        if (child.thingsToInherit["displayFrom"] == source.DisplayName)
                        {
                            child.displayFrom = source.displayFrom;
                        }
                    }
                }
            }  
        }

        /// <summary>
        /// Counts sources, not individual links.
        /// </summary>
        public int checkInheritanceSize()
        {
            return linkedList.Count;
        }

        /// <summary>
        /// Returns the live dictionary, so changes by the caller alter this manager.
        /// </summary>
        public Dictionary<Tag, List<Tag>> getLinkedList()
        {
            return linkedList;
        }

        public void setTempList(Dictionary<string, List<string>> listin)
        {
            if (listin != this.tempList)
            {
                this.tempList = listin;
            }
        }

        /// <summary>
        /// Adds dt once for each tempList entry that names it as key or child. Call it for each
        /// loaded tag before reloadList.
        /// </summary>
        public void checkTempList(Tag dt)
        {
            foreach (string key in tempList.Keys)
            {
                if (dt.DisplayName == key)
                {
                    referencedTags.Add(dt);
                }
                else
                {
                    foreach (string child in tempList[key])
                    {
                        if (dt.DisplayName == child)
                        {
                            referencedTags.Add(dt);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Rebuilds links from the names in tempList. If several referenced tags share a name, the
        /// last one found becomes the source and all of them become children. Keys with no matching
        /// tag are skipped. Dictionary.Add throws if a source is already linked.
        /// </summary>
        public void reloadList()
        {
            foreach (string key in tempList.Keys)
            {
                Tag pTag = null;

                foreach (Tag t in referencedTags)
                {
                    if (t.DisplayName == key)
                    {
                        pTag = t;
                    }
                }

                List<Tag> children = new List<Tag>();

                foreach (string child in tempList[key])
                {
                    foreach(Tag ct in referencedTags)
                    {
                        if(ct.DisplayName == child)
                        {
                            children.Add(ct);
                        }
                    }
                }

                if (pTag != null)
                {
                    linkedList.Add(pTag, children);
                }
            }
        }      

        

    }
}
