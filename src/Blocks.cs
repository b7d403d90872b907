/*
 * Defines a block record linked to a pay item, and a typed block collection built on
 * CollectionBase whose inner List handles storage, removal and lookup by instance or by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    [Serializable()]
    public class Block
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LibraryFilePath { get; set; }
        public string Level { get; set; }
        public PayItem payitem { get; set; }

        /// <summary>
        /// Builds the label shown for a block: Description when it has non-whitespace text,
        /// otherwise Name, then Id in parentheses when Id is non-blank; e.g. Description "Sign" and
        /// Id "12" give "Sign (12)", while a blank Description with Name "B1" and no Id gives "B1".
        /// </summary>
        public string BlockDisplayMember {
            get
            {
                string display = string.Empty;
                if (!string.IsNullOrWhiteSpace(Description) && !string.IsNullOrEmpty(Description))
                {
                    display = Description;
                }
                else
                {
                    display = Name;
                }
                if (!string.IsNullOrWhiteSpace(Id) && !string.IsNullOrEmpty(Id))
                {
                    display = display + " (" + Id + ")";
                }
                return display;
            }
        }
    }

    public class Blocks :CollectionBase
    {
        /// <summary>
        /// Casts from the untyped inner list; an index outside the list throws.
        /// </summary>
        public Block GetItem(int index)
        {
            return (Block)List[index];
        }

        // Adds a block to the collection. 
        public int Add(Block value)
        {
            // Returns the index at which the block was stored.
            return (List.Add(value));
        }

        // Removes a block from the collection. 
        public void Remove(Block value)
        {
            List.Remove(value);
        }
        // Inserts a block at the given index. 
        public void Insert(int index, Block value)
        {
            List.Insert(index, value);
        }
        // Determines whether the collection contains the given block. 
        public bool Contains(Block value)
        {
            // Block does not override Equals, so this finds the same instance, not another block
            // with equal fields.
            return (List.IndexOf(value) >= 0);
        }

        /// <summary>
        /// Linear scan returning the first block whose Name equals the value exactly and
        /// case-sensitively, or null when none matches.
        /// </summary>
        public Block GetBlockByName(string value)
        {
            foreach (Block block in List)
            {
                if(block.Name == value)
                {
                    return block;
                }
            }
            return null;
        }

    }
}
