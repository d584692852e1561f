/*
 * Describes one change in a release: text, category, highlight flag and additional text.
 */
using ServiceLayer.Updater;

namespace ServiceLayer.Updater;

public class ChangeItem
{
    public int Id { get; set; }
    public string Text { get; set; }
    public Category Category { get; set; }
    public bool Highlighted { get; set; }
    public string AdditionalText { get; set; }
}
