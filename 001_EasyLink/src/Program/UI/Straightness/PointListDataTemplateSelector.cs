/*
 * Picks a template by the item's runtime type: an ObservableCollection of
 * MeasurementRecordMetaContainer gets MeasurementPointListTemplate, and anything else gets
 * CircleListTemplate.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace EasyLink.Program.UI.Straightness
{
    class PointListDataTemplateSelector : DataTemplateSelector
    {
        public System.Windows.DataTemplate CircleListTemplate { get; set; }
        public System.Windows.DataTemplate MeasurementPointListTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Exact type comparison, so a subclass of that collection falls through to
            // CircleListTemplate.
            if (item.GetType() == typeof(ObservableCollection<Measurements.Meta.MeasurementRecordMetaContainer>))
                return MeasurementPointListTemplate;
            return CircleListTemplate;
        }
    }
}
