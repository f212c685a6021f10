/*
 * Represents one sender policy exception item with an id, its text and a description. It has no
 * parameterless constructor, and IsSelected starts false through its backing field.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class SenderPolicyExceptionObj
    {
        private bool isSelected;
        public SenderPolicyExceptionObj(int id, string item, string description)
        {
            this.Id = id;
            this.Item = item;
            this.Description = description;
        }


        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }
        public string Item { get; set; }
        public string Description { get; set; }
        public int Id { get; set; }
    }
}
