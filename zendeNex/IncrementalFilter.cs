using System;

namespace zendeNex
{
	/// <summary>
	/// Algorithm used to find a nearby match in a very-large array of data using a binary-search approach.
	/// The goal is to complete the search in log(n) time, unlike the n of an exhaustive search.
	///
	/// This algorithm is to be used when data must be searched for on a per-character basis (as in incremental search),
	/// as typing in one additional character in the string will continue to narrow the search conditions in to
	/// a very fast echelon.
	/// 
	/// Maintaining a stateful object allows data to be passed only once to the search algorithm, which also benefits search time.
	/// </summary>
	public class IncrementalFilter
	{
		#region Members

		private string _textBase = "";
		private int _textBaseLength = 0;
		
		private string	[] _valuesArray = null;
		private int			_arrayLength = 0;

		private int _compResultCache;
		private string _filterText = "";

		private int _index = 0;
		private int _indexTop;
		private int _indexBottom;
		private int _indexCache = 0;

		/// <summary>
		/// Set by CalcStep when the gap between _index and _indexCache is exactly 1 and the last
		/// comparison was negative; the success test then moves the index up by one.
		/// </summary>
		private bool _bHack = false;

		#endregion

		public string FilterText 
		{
			get {return _filterText;}
		}
		
		/// <summary>
		/// valuesArray must be sorted in the order String.Compare uses and must not be empty. The
		/// search starts from the middle element.
		/// </summary>
		public IncrementalFilter(String baseText, String[] valuesArray)
		{
			_valuesArray	= valuesArray;
			_arrayLength	= valuesArray.Length;

			if (_arrayLength < 1)
				throw new ArgumentException("IncrementalFilter can not be used with an empty array");

			_index = _arrayLength/2;

			this.SetBaseText(baseText);
		}

		public void SetBaseText(String baseText)
		{
			_filterText = "";
			_textBase = baseText;
			_textBaseLength = _textBase.Length;
		}


		#region Search

		/// <summary>
		/// The base text prefix is removed and the rest is searched. Text no longer than the base
		/// resets the pivot to the middle and returns 0.
		/// </summary>
		public int GetFilteredIndex(String theText)
		{
			if (theText.Length <= _textBaseLength)
			{
				_index = _arrayLength/2;
				return 0;
			}
			
			_filterText = theText.Substring(_textBaseLength);

			int compResult = String.Compare(_filterText, _valuesArray[_index]);
			_compResultCache = compResult;
		
			//eliminate dead ends
			if (compResult > 0)
				_indexCache = _arrayLength - 1;
			else if (compResult < 0)
				_indexCache = 0;
			else
				return _index;

			_indexTop = Math.Max(_index, _indexCache);
			_indexBottom = Math.Min(_index, _indexCache);

			// The pivot carries over between calls, so each extra typed character starts the
			// search from the previous result.
			return GetFilteredIndex();
		}

		/// <summary>
		/// Bisect the search range around the current index-pivot, then decide on which 
		/// side the match will lie.  The narrowing search will continue until an exact match is found.
		/// </summary>
		private int GetFilteredIndex()
		{
			//success early test
			if (_index == _indexCache)
			{
				if (_bHack == true) //move index by 1 to account for truncation during int-divide step
					_index++;

				return _index;
			}

			//direct overflow past search hint to zero or max, respectively, 
			//then set hint to mid-point
			if (_index < 0)
				_index = 0;
			else if (_index >= _arrayLength)
				_index = _arrayLength/2;

			int step = CalcStep();
			
			//pivot has found an exact match, or no match could possibly exist
			if (_indexTop == _indexBottom) 
				return _index;

			int compResult = String.Compare(_filterText, _valuesArray[_index]);

			//yank up
			if (compResult > 0)
			{
				// On a change of direction, the range closes onto the current pivot and the hint
				// swaps to the opposite bound.
				if (_compResultCache != compResult)
				{
					_indexBottom = _index;
					_indexCache = _indexTop;	
					_compResultCache = compResult;
				}

				_index += step;

				return GetFilteredIndex();
			}
			//yank down
			else if (compResult < 0)
			{
				if (_compResultCache != compResult)
				{
					_indexTop = _index;
					_indexCache = _indexBottom;
					_compResultCache = compResult;
				}

				_index -= step;

				return GetFilteredIndex();
			}
			else //match found
				return _index;
		}
		#endregion
	
		#region Helpers
		private int CalcStep()
		{
			// For example, _index 5 and _indexCache 4 give fStep 0.5 and iStep 0. The returned
			// step is at least 1, so the pivot always moves.
			float fStep = Math.Abs(((float)_index - (float)_indexCache) / 2);
			int iStep = Math.Abs((_index - _indexCache) / 2);

			if ((fStep == 0.5) && (_compResultCache < 0) && (iStep == 0))
				_bHack = true;
			else
				_bHack = false;

			return Math.Max(1, iStep);
		}
		#endregion

	}
}
