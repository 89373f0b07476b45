/*
 * Code-behind for the simulation ribbon tab. Its drop-down lists the base case's components as
 * events. Each of its buttons sets or clears the document's current event and then switches
 * element placement off.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using Titan.Dal;
using Infragistics.Windows.Ribbon;
using BelneLia.ZALRONIX.Infrastructure.Enums;


namespace BelneLia.ZALRONIX.Modules.ShellComponents.Ribbons
{
    public partial class SimulationHomeRibbon : RibbonTabItem
    {
        public SimulationHomeRibbon()
        {
            InitializeComponent();
        }
        private void MenuTool_Opened(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt every time the menu opens, so components added since the last
            // opening appear.
            xamlEventDropDown.ItemsSource = GetEvents();
        }
        private void MenuTool_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ZALRONIXDocument).UpdateCurrentEvent("");
            // Both of these click handlers clear the current event with an empty name and switch
            // placement off. The cast needs DataContext to be a ZALRONIXDocument; any other value
            // leaves a null that throws on the call.
            AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.None;
        }
        private void ButtonTool_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ZALRONIXDocument).UpdateCurrentEvent("");
            AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.None;
            
        }
        private ObservableCollection<EventInfo> GetEvents()
        {
            // Only components with CaseNumber 0 are listed. For example, component 12 tagged P-101
            // appears as "12 - P-101" with Id 12.
            return new ObservableCollection<EventInfo>(from c in DatabaseHelper.CurrentCaseObject.datComponents
                    where c.CaseNumber == 0
                    select new EventInfo() {Name = string.Format("{0} - {1}", c.ComponentID, c.Tag), Id = c.ComponentID});
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Content, turned into text, becomes the event name passed to the
            // document.
            string eventName = (sender as Infragistics.Windows.Ribbon.ButtonTool).Content.ToString();
            (this.DataContext as ZALRONIXDocument).UpdateCurrentEvent(eventName);
            AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.None;

        }
    }
    public class EventInfo
    {
        public String Name { get; set; }
        public decimal Id { get; set; }
    }
}
