namespace EvbeDex.License.Activation
{
	/// <summary>
	/// The answer of an activation, as the EvbeDex License API returns it
	/// </summary>
	public class ActivationApiOutputs
	{
		/// <summary>
		/// When Result is false, ActivationResult holds the reason and the four activation fields
		/// stay null.
		/// </summary>
		public bool Result { get; set; }
		public ActivationResultCodes ActivationResult { get; set; }
		public string ActivationString { get; set; }
		public string ActivationStringMethod { get; set; }
		public string ActivationSignature { get; set; }
		public string ActivationSignatureMethod { get; set; }
	}
}
