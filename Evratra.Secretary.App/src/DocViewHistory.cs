/*
 * Pairs a shown data view model with its display context as one history entry. An entry counts as
 * empty when its view model is null or an EmptyVM.
 */
namespace Evratra.Secretary.App
{
    class DocViewHistory
    {
        public DocViewHistory(DataVM dataVM, IDataDisplayContext context)
        {
            DataVM = dataVM;
            DataContext = context;
        }

        public bool IsEmpty()
        {
            return DataVM == null || DataVM is EmptyVM;
        }

        public DataVM DataVM { get; set; }
        public IDataDisplayContext DataContext { get; set; }
    }
}
