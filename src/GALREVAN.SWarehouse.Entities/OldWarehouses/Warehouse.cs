#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    /// <summary>
    /// The access list is stored as text in ACL. ACLObject is parsed from it on first read.
    /// </summary>
    public class Warehouse
    {
        private ACLObject aclObject;
        private string aclText;

        [Key]
        public Guid WarehouseId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Location { get; set; }
        public string GeoLocation { get; set; }
        public List<string> ImageUrlList { get; set; }
        public bool IsActive { get; set; }
        public string WarehouseTypeName { get; set; }
        public int? WarehouseTypeValue { get; set; }
        public Guid? ManagerId { get; set; }
        public string ManagerName { get; set; }

        /// <summary>
        /// Stored text of <see cref="ACLObject"/>; rebuilt from it while the object is loaded.
        /// </summary>
        public string ACL
        {
            // While the object is loaded the text is rebuilt on each read, so edits to
            // ACLObject.ACLItems show up here without reassigning.
            get => aclObject != null ? EntityJson.Write(aclObject) : aclText;
            // Dropping the loaded object makes the next ACLObject read parse this new text.
            set { aclText = value; aclObject = null; }
        }

        [NotMapped]
        public ACLObject ACLObject
        {
            // Text that reads as null yields an empty ACLObject. Once read, it is cached and
            // drives ACL.
            get => aclObject ??= EntityJson.Read<ACLObject>(aclText) ?? new ACLObject();
            set => aclObject = value;
        }

        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
