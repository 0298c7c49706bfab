/*
 * Bundles one CAN command's class, number, sub number, payload, start conditions and completion
 * callback, plus an Answer slot that both constructors leave null.
 */
namespace ZENLELIO.MTB.MicControl {
	/// <summary>
	/// Parameters of a CAN message.
	/// </summary>
	public class MsgParams {
		public short CmdClass;
		public short CmdNr;
		public short CmdSubNr;
		public object Data;
		public int[]  StartConditions;
		public CompletionFuncDelegate CompletionFunc;
		public object Answer;
		
		public MsgParams(short cmdClass, short cmdNr, short cmdSubNr, object data, int[] startConditions,
		                 CompletionFuncDelegate completionFunc) {
			CmdClass = cmdClass;
			CmdNr = cmdNr;
			CmdSubNr = cmdSubNr;
			Data = data;
			StartConditions = startConditions;
			CompletionFunc = completionFunc;
			Answer = null;
		}
		
		/// <summary>
		/// Copies the request fields, but the StartConditions array is shared with the source
		/// rather than cloned, and Answer starts null again.
		/// </summary>
		public MsgParams(MsgParams source) {
			CmdClass = source.CmdClass;
			CmdNr = source.CmdNr;
			CmdSubNr = source.CmdSubNr;
			Data = source.Data;
			StartConditions = source.StartConditions;
			CompletionFunc = source.CompletionFunc;
			Answer = null;
		}
	}
}
