namespace SolbeTo.Statistics
{
    /// <summary>
    /// The data changes panel of the statistics page; its view model comes from the container.
    /// </summary>
    public partial class DataChangesStatisticsControl
    {
        public DataChangesStatisticsControl(DataChangesStatisticsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
