/*
 * Stores a remark on one IFC element, keyed by a Guid and tied to the element through its
 * GlobalId, together with author, text, a completion flag and a picture reference. Create fills it
 * from a live entity, and PicturePath is runtime-only.
 */
using LiteDB;
using System;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Evvavan.Model.Project
{
    public class EvvavanProjectComment
    {
        [BsonId]
        public Guid Id { get; set; }
        public DateTime Created { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string ItemGlobalId { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public string Comment { get; set; }
        public bool Completed { get; set; }
        public string PictureRef { get; set; }
        [BsonIgnore]
        public string PicturePath { get; set; }

        public override string ToString()
        {
            // Shows only the date part, in the current culture's short date format.
            return UserName + " (" + Created.Date.ToShortDateString() + "): " + Comment;
        }

        /// <summary>
        /// A new remark by the given user on the element, which must have a GlobalId.
        /// </summary>
        public static EvvavanProjectComment Create(IPersistEntity element, string comment, string userId, string userName)
        {
            // Throws InvalidCastException if the entity is not an IIfcRoot. Completed and
            // PictureRef keep their defaults, and Created uses local time.
            var root = (IIfcRoot)element;
            return new EvvavanProjectComment
            {
                Id = Guid.NewGuid(),
                Created = DateTime.Now,
                UserId = userId,
                UserName = userName,
                ItemGlobalId = root.GlobalId.ToString(),
                ItemName = root.Name ?? string.Empty,
                ItemType = element.ExpressType?.Name,
                Comment = comment
            };
        }


    }
}
