/*
 * Holds one choice of the grouped item picker as four strings that only the constructor sets; the
 * private setters keep them fixed for other classes, and none of them is checked for null or
 * empty.
 */
namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// A choice of the grouped item picker.
    /// </summary>
    public class CommonPickerItem
    {
        public CommonPickerItem(string id, string name, string description, string group)
        {
            Id = id;
            Name = name;
            Description = description;
            Group = group;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Group { get; private set; }
    }
}
