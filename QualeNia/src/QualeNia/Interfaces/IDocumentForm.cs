/*
 * A document with a settable title that raises property-change notifications.
 */
using System.ComponentModel;

namespace QualeNia.Interfaces;

public interface IDocumentForm : INotifyPropertyChanged
{
    string Title { get; set; }
}
