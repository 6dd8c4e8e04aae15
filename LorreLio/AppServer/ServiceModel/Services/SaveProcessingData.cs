using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	/// <summary>
	/// Posts the JSON result of processing an uploaded change back to the server, keyed by customer
	/// and ChangeUuId.
	/// </summary>
	[Route("/saveprocessingdata")]
	public class SaveProcessingData : IReturn<SaveProcessingDataResponse>
	{
		/// <summary>
		/// Customer IrisUuId Guid
		/// </summary>
		public string CustomerUuId { get; set; }
		/// <summary>
		/// Previous uploaded change
		/// </summary>
		public string ChangeUuId { get; set; }
		/// <summary>
		/// Json table to save
		/// </summary>
		public string Data { get; set; }
        /// <summary>
        /// Marks the submission as partial; it corresponds to the nullable PartialSubmission on
        /// DataChanges.
        /// </summary>
        public bool PartialSubmission { get; set; }
    }

	public class SaveProcessingDataResponse
	{
		public bool Result { get; set; }
	}

    /// <summary>
    /// One processed row. Type holds one of the listed tokens, and the NEW_ prefix separates
    /// created records from edited ones.
    /// </summary>
    public class ProcessedRecord
    {
        /// <summary>
        /// Value of this tupel
        /// </summary>
        public string Type { get; set; } // NEW_COLLOBJECT | COLLOBJECT | NEW_COLLITEM | COLLITEM | DELETE_COLLITEM  
                                         // | NEW_OBJECTEVENT | OBJECTEVENT | NEW_INVENTORYEVENT | INVENTORYEVENT | NEW_TASKEVENT | TASKEVENT   
                                         // | NEW_PERSONNEL | PERSONNEL | NEW_OBJECTIMAGES | OBJECTIMAGES 
        /// <summary>
        /// Whethe this is the database id or a cloud id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// A text ready for display
        /// </summary>
        public string Text { get; set; }
    }
}
