/*
 * Package record whose item list is stored as JSON text in ItemList. The two private fields hold
 * either the parsed list or the raw text, and each property switches between them.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.SWarehouse.Entities.Models;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    public class Package
    {
        /// <summary>
        /// When set, this list is the source of truth and itemText is ignored on save.
        /// </summary>
        private List<ItemObject> itemObjects;
        private string itemText;

        [Key]
        public Guid PackageId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public Guid? PackageTypeId { get; set; }
        [ForeignKey(nameof(PackageTypeId))]
        public PackageType PackageType { get; set; }

        /// <summary>
        /// Stored text of <see cref="ItemObjects"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string ItemList
        {
            // Serialized on every read once the list is loaded, so changes made in place to the
            // list are picked up.
            get => itemObjects != null ? EntityJson.Write(itemObjects) : itemText;
            set { itemText = value; itemObjects = null; }
        }

        [NotMapped]
        public List<ItemObject> ItemObjects
        {
            // Null, blank or unreadable text gives a new empty list, and ItemList then returns
            // "[]" instead of the stored text.
            get => itemObjects ??= EntityJson.Read<List<ItemObject>>(itemText) ?? new List<ItemObject>();
            set => itemObjects = value;
        }

        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
