/*
 * Internal contracts for filter sets, filters, spectral influencers and dual camera splitters.
 * Each reports its type through GetMTBType and produces a new entry from a given name.
 */
namespace ZENLELIO.MTB.Config
{
	// SPECIAL FUNCTIONALITY

	interface IFilterSet {
		string GetMTBType();
		string GetNewFilter(string newNodeName, string newShortName2);
		bool HasAreas { get; }
	}

	interface IFilter {
		string GetMTBType();
		string GetNewFilter(string newNodeName);
		int GetNumAreas();
		string GetTableHeadline();
		string Lo { get; }
		string Hi { get; }
	}

	interface ISpectralinfluencer {
		string GetMTBType();
		string GetNewFilter(string newNodeName);
		string GetTable1Headline();
		string GetTable2Headline();
		string Table1Tag { get; }
		string Table2Tag { get; }
	}

	interface IDualCameraSplitter {
		string GetMTBType();
		string GetNewSplitterName();
		string GetNewSplitter(string newNodeName);
	}
}
