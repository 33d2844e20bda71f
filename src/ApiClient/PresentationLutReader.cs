/*
 * Maps an input value to an 8-bit output according to the presentation LUT settings in a DICOM
 * dataset. The constructor picks one of three modes from a clone of the dataset: a named shape
 * string when present, else explicit LUT data from the first sequence item, else none. MapValue
 * then routes by mode. LUT data is looked up by index and rescaled by its entry bit depth. The
 * other modes scale linearly to 0..255, and shape mode may then bend the result with a curve.
 */
using System;
using System.Collections.Generic;
using Dicom.Data;

namespace ApiClient
{
	internal class PresentationLutReader
	{
		private readonly DicomUID _sopClassUid;

		private readonly DcmDataset _dataset;

		private readonly ReferenceKind _mode;

		private readonly string _lutShape;

		private readonly int _entryCount;

		private readonly int _firstMappedValue;

		private readonly int _bitsPerEntry;

		/// <summary>
		/// Set only in LUTData mode and null in the other modes.
		/// </summary>
		private readonly ushort[] _lutData;

		public PresentationLutReader(DicomUID sopClassUid, DcmDataset dataset)
		{
			// The dataset is required, while sopClassUid is stored without any null check.
			if (dataset == null)
			{
				throw CreateArgumentNullException(Module.r<string>(1545615744u));
			}
			_sopClassUid = sopClassUid;
			// All later reads, and DatasetClone, use the result of Clone rather than the caller's
			// dataset.
			_dataset = CloneDataset(dataset);
			_lutShape = GetStringValue(_dataset, DicomTags.PresentationLUTShape, string.Empty);
			DcmItemSequence sequence = GetSequence(_dataset, DicomTags.PresentationLUTSequence);
			// A non-empty shape wins even if a LUT sequence is also present, so the sequence is
			// then never read.
			if (!IsEmptyString(_lutShape))
			{
				_mode = ReferenceKind.Shape;
				return;
			}
			// A missing or empty sequence leaves the mode as None, so MapValue only scales
			// linearly.
			if (sequence == null || GetSequenceItems(sequence).Count <= 0)
			{
				_mode = ReferenceKind.None;
				return;
			}
			_mode = ReferenceKind.LUTData;
			// Only the first sequence item is used. A descriptor without exactly three values, or
			// a missing or empty LUTData value list, makes the constructor throw.
			int[] descriptor = ReadDescriptor(GetItemDataset(GetSequenceItems(sequence)[0]));
			// DICOM stores a count of 65536 entries as 0 in the descriptor's first value.
			_entryCount = ((descriptor[0] != 0) ? descriptor[0] : 65536);
			_firstMappedValue = descriptor[1];
			_bitsPerEntry = descriptor[2];
			_lutData = ReadLutData(GetItemDataset(GetSequenceItems(sequence)[0]));
		}

		public DicomUID SopClassUid
		{
			get
			{
				return _sopClassUid;
			}
		}

		public ReferenceKind Mode => _mode;

		public string LutShape => _lutShape;

		public bool HasInverseShape
		{
			get
			{
				if (_mode == ReferenceKind.Shape)
				{
					// True only in shape mode when the shape equals this one fixed string,
					// compared case-sensitively.
					return StringEquals(_lutShape, Module.s<string>(2381150005u));
				}
				return false;
			}
		}

		public DcmDataset DatasetClone => CloneDataset(_dataset);

		/// <summary>
		/// A non-positive maxValue becomes 1 so the division in ScaleToByte stays valid, and
		/// negative inputs become 0.
		/// </summary>
		public byte MapValue(int value, int maxValue)
		{
			if (maxValue < 1)
			{
				maxValue = 1;
			}
			if (value < 0)
			{
				value = 0;
			}
			// LUT mode skips the upper clamp because its input is indexed against the descriptor's
			// first mapped value, not against maxValue.
			if (value > maxValue && _mode != ReferenceKind.LUTData)
			{
				value = maxValue;
			}
			if (_mode == ReferenceKind.LUTData)
			{
				return LookupLut(value);
			}
			// Linear scaling: for example, 128 of 255 gives 128, and 300 of 255 is first clamped
			// to 255, which gives 255.
			byte scaled = ScaleToByte(value, maxValue);
			if (_mode == ReferenceKind.Shape)
			{
				return ApplyShape(scaled);
			}
			return scaled;
		}

		private byte LookupLut(int value)
		{
			if (_lutData == null || _lutData.Length == 0)
			{
				return 0;
			}
			int index;
			// Inputs at or below the first mapped value take the first entry, and inputs past the
			// last take the final one. With first mapped value 100 and 256 entries, 50 gives index
			// 0, 400 gives 255 and 150 gives 50.
			if (value <= _firstMappedValue)
			{
				index = 0;
			}
			else if (value >= _firstMappedValue + _entryCount - 1)
			{
				index = _entryCount - 1;
			}
			else
			{
				index = value - _firstMappedValue;
			}
			if (index < 0)
			{
				index = 0;
			}
			// Keeps the index inside LUT data that is shorter than the descriptor's entry count.
			if (index >= _lutData.Length)
			{
				index = _lutData.Length - 1;
			}
			// The output range follows the descriptor bit depth, so 12 bits gives 4095, and depths
			// outside 1..30 fall back to 65535.
			int maxLut = (_bitsPerEntry > 0 && _bitsPerEntry < 31) ? ((1 << _bitsPerEntry) - 1) : 65535;
			return ScaleToByte(_lutData[index], maxLut);
		}

		private byte ApplyShape(byte value)
		{
			// An unrecognized shape falls through and returns the value unchanged.
			string lutShape = LutShape;
			if (StringEquals(lutShape, Module.q<string>(2132399160u)))
			{
				return value;
			}
			if (StringEquals(lutShape, Module.t<string>(2446270899u)))
			{
				return ApplyCurve(value, exponential: true);
			}
			if (StringEquals(lutShape, Module.p<string>(833839971u)))
			{
				return ApplyCurve(value, exponential: false);
			}
			return value;
		}

		private static byte ApplyCurve(byte value, bool exponential)
		{
			// Works on 0..1. With exponential true (10^x-1)/9 maps 128 to about 64. With false
			// log10(1+9x) maps 128 to about 190. Both keep 0 and 255 fixed.
			double ratio = value / 255.0;
			double curve;
			if (exponential)
			{
				curve = (ComputePower(10.0, ratio) - 1.0) / 9.0;
			}
			else
			{
				curve = ComputeLog10(1.0 + 9.0 * ratio);
			}
			int result = (int)RoundValue(curve * 255.0);
			if (result > 255)
			{
				result = 255;
			}
			if (result < 0)
			{
				result = 0;
			}
			return (byte)result;
		}

		private static byte ScaleToByte(int value, int maxLut)
		{
			if (maxLut < 1)
			{
				return 0;
			}
			// Results are clamped to 0..255 and rounded with Math.Round's default to-even rule, so
			// 2048 of 4095 gives 127.53 and then 128.
			double scaled = value * 255.0 / maxLut;
			if (scaled >= 255.0)
			{
				return byte.MaxValue;
			}
			if (scaled <= 0.0)
			{
				return 0;
			}
			return (byte)RoundValue(scaled);
		}

		private static int[] ReadDescriptor(DcmDataset dataset)
		{
			// Values are read in order as entry count, first mapped value and bits per entry,
			// matching how the constructor uses them.
			object[] valueObjectArray = GetValueObjects(FindElement(dataset, DicomTags.LUTDescriptor));
			if (valueObjectArray == null || valueObjectArray.Length != 3)
			{
				throw CreateInvalidOperationException(Module.p<string>(2729330185u));
			}
			int[] array = new int[3];
			for (int i = 0; i < valueObjectArray.Length; i++)
			{
				array[i] = ToInt(valueObjectArray[i]);
			}
			return array;
		}

		private static ushort[] ReadLutData(DcmDataset dataset)
		{
			object[] valueObjectArray = GetValueObjects(FindElement(dataset, DicomTags.LUTData));
			if (valueObjectArray == null || valueObjectArray.Length == 0)
			{
				throw CreateInvalidOperationException(Module.q<string>(2808107167u));
			}
			ushort[] array = new ushort[valueObjectArray.Length];
			for (int i = 0; i < valueObjectArray.Length; i++)
			{
				// Convert.ToUInt16 throws on values outside 0..65535.
				array[i] = ToUShort(valueObjectArray[i]);
			}
			return array;
		}

		internal static ArgumentNullException CreateArgumentNullException(string paramName)
		{
			return new ArgumentNullException(paramName);
		}

		internal static DcmDataset CloneDataset(DcmDataset dataset)
		{
			return dataset.Clone();
		}

		internal static string GetStringValue(DcmDataset dataset, DicomTag tag, string defaultValue)
		{
			return dataset.GetString(tag, defaultValue);
		}

		internal static DcmItemSequence GetSequence(DcmDataset dataset, DicomTag tag)
		{
			return dataset.GetSQ(tag);
		}

		internal static bool IsEmptyString(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		internal static IList<DcmItemSequenceItem> GetSequenceItems(DcmItemSequence sequence)
		{
			return sequence.SequenceItems;
		}

		internal static DcmDataset GetItemDataset(DcmItemSequenceItem item)
		{
			return item.Dataset;
		}

		internal static bool StringEquals(string text, string value)
		{
			return text == value;
		}

		internal static double ComputeLog10(double d)
		{
			return Math.Log10(d);
		}

		internal static double ComputePower(double x, double y)
		{
			return Math.Pow(x, y);
		}

		internal static double RoundValue(double value)
		{
			return Math.Round(value);
		}

		internal static DcmElement FindElement(DcmDataset dataset, DicomTag tag)
		{
			return dataset.GetElement(tag);
		}

		internal static object[] GetValueObjects(DcmElement element)
		{
			return element.GetValueObjectArray();
		}

		internal static InvalidOperationException CreateInvalidOperationException(string message)
		{
			return new InvalidOperationException(message);
		}

		internal static int ToInt(object value)
		{
			return Convert.ToInt32(value);
		}

		internal static ushort ToUShort(object value)
		{
			return Convert.ToUInt16(value);
		}
	}
}
