/*
 * Decodes fixed-layout byte records from a NanoFS image into typed headers and sample records, and
 * turns a recovered file's bytes into CSV text rows. Root, directory and file headers each occupy
 * 32 bytes read at a caller-given offset, with fields in the host byte order used by BitConverter.
 * NanoFileSystemRecoveredFile holds a file's name, type and raw bytes. SetData should come before
 * ConvertToCSV, which picks a record decoder by file type and appends rows to CSV.
 * NanoFileSystemRecoveredFileSystem groups recovered files with root and free-table bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace NanoFileSystem
{
	#region EventArgs
	/// <summary>
	/// Passed to NanoFileSystemFinish handlers alongside the recovered file system.
	/// </summary>
	public class NanoFileSystemEventArgs
	{
		public NanoFileSystemEventArgs(NanoFileSystemUploadStatus status)
		{
			Status = status;
		}

		public NanoFileSystemUploadStatus Status { get; set; }
	}
	#endregion

	#region NanoFileSystemFile
	/// <summary>
	/// Reads only the four bytes every entry starts with, the type code and block offset, which is
	/// enough to tell an entry's kind before choosing a fuller decoder.
	/// </summary>
	public class NanoFileSystemHeader
	{
		public ushort filetype;
		public ushort block_offset;

		public NanoFileSystemHeader(byte[] data, int offset)
		{
			filetype = BitConverter.ToUInt16(data, offset + 0);
			block_offset = BitConverter.ToUInt16(data, offset + 2);
		}
	}

	public class NanoFileSystemRoot
	{
		public ushort filetype;
		public ushort block_offset;
		public string name;
		public ushort version;
		public ushort erase_size;
		public ushort block_size;
		public ushort block_count;
		public ushort spare1;
		public ushort crc;
		
		public NanoFileSystemRoot(byte[] data, int offset)
		{
			filetype		= BitConverter.ToUInt16(data, offset + 0);
			block_offset	= BitConverter.ToUInt16(data, offset + 2);
			// The name is a 16-byte ASCII field at offsets 4 to 19.
			name			= System.Text.Encoding.ASCII.GetString(data, offset + 4, 16);
			// If the field holds no NUL, IndexOf returns -1 and Substring throws; the empty catch
			// then keeps all 16 characters.
			try
			{
				name = name.Substring(0, name.IndexOf('\0'));
			}
			catch
			{

			}
			version			= BitConverter.ToUInt16(data, offset + 20);
			erase_size		= BitConverter.ToUInt16(data, offset + 22);
			block_size		= BitConverter.ToUInt16(data, offset + 24);
			block_count		= BitConverter.ToUInt16(data, offset + 26);
			spare1			= BitConverter.ToUInt16(data, offset + 28);
			crc				= BitConverter.ToUInt16(data, offset + 30);
		}

		/// <summary>
		/// Passes only when the name is exactly "NanoFS" (case-sensitive) and the type is root;
		/// version, sizes and crc are not checked.
		/// </summary>
		public bool IsValid()
		{
			if (!string.Equals(name, "NanoFS")) return false;
			if (filetype != (ushort)NanoFileSystemFileType.NANO_FS_FILE_ROOT) return false;
			return true;
		}
	}

	public class NanoFileSystemDirectory
	{
		public ushort filetype;
		public ushort block_offset;
		public string name;
		public ushort spare1;
		public ushort spare2;
		public ushort spare3;
		public ushort crc;

		public NanoFileSystemDirectory(byte[] data, int offset)
		{
			filetype = BitConverter.ToUInt16(data, offset + 0);
			block_offset = BitConverter.ToUInt16(data, offset + 2);
			// Directory and file names get 20 bytes (offsets 4 to 23), four more than the root's
			// name, because these entries have no version or size fields.
			name = System.Text.Encoding.ASCII.GetString(data, offset + 4, 20);
			try
			{
				name = name.Substring(0, name.IndexOf('\0'));
			}
			catch
			{

			}
			spare1 = BitConverter.ToUInt16(data, offset + 24);
			spare2 = BitConverter.ToUInt16(data, offset + 26);
			spare3 = BitConverter.ToUInt16(data, offset + 28);
			crc = BitConverter.ToUInt16(data, offset + 30);
		}
	}

	/// <summary>
	/// Same layout as NanoFileSystemDirectory; the two differ only in the filetype value.
	/// </summary>
	public class NanoFileSystemFile
	{
		public ushort filetype;
		public ushort block_offset;
		public string name;
		public ushort spare1;
		public ushort spare2;
		public ushort spare3;
		public ushort crc;

		public NanoFileSystemFile(byte[] data, int offset)
		{
			filetype = BitConverter.ToUInt16(data, offset + 0);
			block_offset = BitConverter.ToUInt16(data, offset + 2);
			name = System.Text.Encoding.ASCII.GetString(data, offset + 4, 20);
			try
			{
				name = name.Substring(0, name.IndexOf('\0'));
			}
			catch
			{

			}
			spare1 = BitConverter.ToUInt16(data, offset + 24);
			spare2 = BitConverter.ToUInt16(data, offset + 26);
			spare3 = BitConverter.ToUInt16(data, offset + 28);
			crc = BitConverter.ToUInt16(data, offset + 30);
		}
	}
	#endregion

	#region FileType Logs
	public class FileTypeLogData
	{
		public uint timestamp;
		public float t_in;
		public float t_cj;
		public ushort tc_type;
        
        public FileTypeLogData()
        {
            timestamp = 0;
            t_in = 0.0f;
            t_cj = 0.0f;
            tc_type = 0;
        }

        /// <summary>
        /// Each record is 8 bytes: a uint timestamp, a signed Int16 of tenths of a degree, then a
        /// packed word.
        /// </summary>
        public FileTypeLogData(byte[] data, int index)
		{
			timestamp	= BitConverter.ToUInt32(data, index + 0);

			short fpa	= BitConverter.ToInt16(data, index + 4);
			// For example, fpa = 235 gives 23.5.
			t_in		= fpa / 10.0f;

			// The top 4 bits hold tc_type and the low 12 bits hold signed tenths. For example,
			// 0x1064 gives tc_type 1 and 0x064 = 100, so t_cj is 10.0.
			ushort temp = BitConverter.ToUInt16(data, index + 6);
			tc_type		= (ushort)((temp & 0xf000) >> 12);
			temp &= 0x0fff;
			// Sign-extends the 12-bit value into 16 bits so the cast to short yields a negative
			// number.
			if ((temp & 0x0800)== 0x0800)
			{
				temp |= 0xf000;
			}
			t_cj		= (short)temp / 10.0f;
		}

		/// <summary>
		/// ConvertToCSV adds this to its index to step to the next record.
		/// </summary>
		public int Size
		{
			get
			{
				return 8;
			}
		}
	}
	
	public class FileTypeBatteryLog
	{
		public uint timestamp;
		public float t_in;
		public float t_cj;
		public ushort tc_type;
		public float v_batt;
		public ushort batt_mode;
		public float v_in_cal;

        public FileTypeBatteryLog()
        {
            timestamp = 0;
            t_in = 0.0f;
            t_cj = 0.0f;
            tc_type = 0;
            v_batt = 0.0f;
            batt_mode = 0;
            v_in_cal = 0.0f;
        }

		/// <summary>
		/// Each 16-byte record repeats the first 8 bytes of FileTypeLogData, then adds battery
		/// millivolts, mode and a float.
		/// </summary>
		public FileTypeBatteryLog(byte[] data, int index)
		{
			timestamp	= BitConverter.ToUInt32(data, index + 0);

			short fpa	= BitConverter.ToInt16(data, index + 4);
			t_in		= fpa / 10.0f;

			ushort temp = BitConverter.ToUInt16(data, index + 6);
			tc_type		= (ushort)((temp & 0xf000) >> 12);
			temp &= 0x0fff;
			if ((temp & 0x0800) == 0x0800)
			{
				temp |= 0xf000;
			}
			t_cj		= (short)temp / 10.0f;

			ushort adc_in = BitConverter.ToUInt16(data, index + 8);
			// For example, 3700 gives 3.7 volts.
			v_batt		= adc_in / 1000.0f;

			batt_mode	= BitConverter.ToUInt16(data, index + 10);

			v_in_cal	= BitConverter.ToSingle(data, index + 12);
		}

		public int Size
		{
			get
			{
				return 16;
			}
		}
	}

	public class FileTypeCalibrationData
	{
		public uint timestamp;
		public uint   SerialNo;
		public float Gain, Offset;
		public float Gain32, Offset32;
		public float CJOffset;
		public float[] DAC_Lo;
		public float[] DAC_Hi;
		public uint[] Blank;
		
		public FileTypeCalibrationData()
		{
			timestamp = 0;
			SerialNo = 0;
			this.Gain = 1.0f;
			this.Offset = 0.0f;
			this.Gain32 = 1.0f;
			this.Offset32 = 0.0f;
			this.CJOffset = 0.0f;
			DAC_Lo = new float[5];
			DAC_Hi = new float[5];
			Blank = new uint[15];
		}

		public FileTypeCalibrationData(byte[] data, int index)
		{
			// Must run first: it allocates DAC_Lo and DAC_Hi, which the loop below writes into,
			// and zeroes Blank, which is never read from data.
			CreateBlank();
			timestamp = BitConverter.ToUInt32(data, index + 0);
			SerialNo = BitConverter.ToUInt32(data, index + 4);
			this.Gain = BitConverter.ToSingle(data, index + 8);
			this.Offset = BitConverter.ToSingle(data, index + 12);
			this.Gain32 = BitConverter.ToSingle(data, index + 16);
			this.Offset32 = BitConverter.ToSingle(data, index + 20);
			this.CJOffset = BitConverter.ToSingle(data, index + 24);
			for(int i=0; i<5; i++)
			{
				// DAC_Lo covers offsets 28 to 47 and DAC_Hi covers 48 to 67; bytes 68 to 127 of
				// the 128-byte record are not read.
				DAC_Lo[i] = BitConverter.ToSingle(data, index + 28 + 4 * i);
				DAC_Hi[i] = BitConverter.ToSingle(data, index + 48 + 4 * i);
			}
		}

		void CreateBlank()
		{
			timestamp = 0;
			SerialNo = 0;
			this.Gain = 1.0f;
			this.Offset = 0.0f;
			this.Gain32 = 1.0f;
			this.Offset32 = 0.0f;
			this.CJOffset = 0.0f;
			DAC_Lo = new float[5];
			DAC_Hi = new float[5];
			Blank = new uint[15];
		}

		public int Size
		{
			get
			{
				return 128;
			}
		}
	}
	#endregion

	#region Recovered File
	public class NanoFileSystemRecoveredFile
	{
		public string Filename;
		public NanoFileSystemFileType FileType;
		public List<byte> RawData;
		public List<string> CSV;

		public NanoFileSystemRecoveredFile(string filename, NanoFileSystemFileType filetype)
		{
			Filename = filename;
			FileType = filetype;
			RawData = new List<byte>();
			CSV = new List<string>();
		}

		public void SetData(List<byte> data)
		{
			// Copies the list, so later changes to the caller's list do not reach RawData.
			RawData = new List<byte>(data);
		}

		/// <summary>
		/// Appends to CSV rather than replacing it, so a second call repeats every row. Columns are
		/// joined with the current culture's list separator.
		/// </summary>
		public void ConvertToCSV()
		{
			string listSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

			string s;
			int index = 0;
			// Record loops run while index is below the length. If a record is only partly present
			// at the end, BitConverter throws ArgumentException.
			byte[] raw_data = RawData.ToArray();

			// A type other than the four handled here adds no rows.
			if (FileType == NanoFileSystemFileType.NANO_FS_FILE_LOGv1)
			{
				uint timestamp;
				short fPa;
				float T_JCT;
				float V_batt;
				int charge_mode;

				CSV.Add("Time" + listSep + "Sample no." + listSep + "T_cj" + listSep + "V_batt" + listSep + "Charge Mode");
				CSV.Add("" + listSep + "" + listSep + "°C" + listSep + "V" + listSep);

				int Current_Sample = 0;
				while (index < raw_data.Length)
				{
					timestamp = BitConverter.ToUInt32(raw_data, index + 0);
					// Records whose timestamp is all ones or zero are skipped but still stepped
					// over, so the sample number counts only kept records.
					if (timestamp != 0xffffffff && timestamp != 0x00000000)
					{
						fPa = BitConverter.ToInt16(raw_data, index + 4);
						ushort temp = BitConverter.ToUInt16(raw_data, index + 6);
						// In this version the Int16 at offset 4 holds battery millivolts, not
						// temperature, and the top nibble of the packed word is the charge mode.
						V_batt = fPa / 1000.0f;
						// As in FileTypeLogData, bit 11 is the sign of the 12-bit field, so 0x0FF6
						// gives -1.0.
						T_JCT = (short)((temp & 0x0800) == 0x0800 ? temp | 0xf000 : temp & 0x0fff) / 10.0f;
						charge_mode = (temp & 0xf000) >> 12;

						// The timestamp counts seconds after 1970-01-01, treated as UTC and shown
						// in local time.
						DateTime sample_time = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
						sample_time = sample_time.AddSeconds(timestamp).ToLocalTime();

						// The H:m:s format does not pad with zeros, so 09:05:07 appears as 9:5:7.
						s = sample_time.ToString("yyyy-MM-dd H:m:s") + listSep;
						s += Current_Sample.ToString() + listSep;
						s += string.Format("{0:F1}", T_JCT) + listSep;
						s += string.Format("{0:F3}", V_batt) + listSep;
						s += string.Format("{0:D}", charge_mode) + listSep;
						CSV.Add(s);
						Current_Sample++;
					}
					index += 8;
				}
				CSV.Add("");
			}
			else if (FileType == NanoFileSystemFileType.NANO_FS_FILE_LOGv2)
			{
				CSV.Add("Time" + listSep + "Sample no." + listSep + "T_in" + listSep + "T_cj");
				CSV.Add("" + listSep + "" + listSep + "°C" + listSep + "°C" + listSep);

				int Current_Sample = 0;
				while(index < raw_data.Length)
				{
					// Decoding is delegated to FileTypeLogData, and the index advances by its
					// 8-byte Size.
					FileTypeLogData ftData = new FileTypeLogData(raw_data, index);
					if (ftData.timestamp != 0xffffffff && ftData.timestamp != 0x00000000)
					{
						DateTime sample_time = (new DateTime(1970, 1, 1, 0, 0, 0, 0)).ToLocalTime().AddSeconds(ftData.timestamp).ToLocalTime();

						s = sample_time.ToString("yyyy-MM-dd H:m:s") + listSep;
						s += Current_Sample.ToString() + listSep;
						s += string.Format("{0:F1}", ftData.t_in) + listSep;
						s += string.Format("{0:F1}", ftData.t_cj);
						CSV.Add(s);
						Current_Sample++;
					}
					index += ftData.Size;
				}
				CSV.Add("");
			}
			else if (FileType == NanoFileSystemFileType.NANO_FS_FILE_BATTv1)
			{
				CSV.Add("Time" + listSep + "Sample no." + listSep + "T_in" + listSep + "T_cj" + listSep + "V_in" + listSep + "V_batt" + listSep + "Charge Mode" + listSep + "TC_type");
				CSV.Add("" + listSep + "" + listSep + "°C" + listSep + "°C" + listSep + "mV" + listSep + "V" + listSep + "" + listSep + "");

				int Current_Sample = 0;
				while (index < raw_data.Length)
				{
					// Decoding is delegated to FileTypeBatteryLog, and the index advances by its
					// 16-byte Size.
					FileTypeBatteryLog ftData = new FileTypeBatteryLog(raw_data, index);
					if (ftData.timestamp != 0xffffffff && ftData.timestamp != 0x00000000)
					{
						DateTime sample_time = (new DateTime(1970, 1, 1, 0, 0, 0, 0)).ToLocalTime().AddSeconds(ftData.timestamp).ToLocalTime();

						s = sample_time.ToString("yyyy-MM-dd H:m:s") + listSep;
						s += Current_Sample.ToString() + listSep;
						s += string.Format("{0:F3}", ftData.t_in) + listSep;
						s += string.Format("{0:F1}", ftData.t_cj) + listSep;
						s += string.Format("{0:F4}", ftData.v_in_cal) + listSep;
						s += string.Format("{0:F3}", ftData.v_batt) + listSep;
						s += string.Format("{0:D}", ftData.batt_mode) + listSep;
						s += string.Format("{0:D}", ftData.tc_type) + listSep;
						CSV.Add(s);
						Current_Sample++;
					}
					index += ftData.Size;
				}
				CSV.Add("");
			}
			else if (FileType == NanoFileSystemFileType.NANO_FS_FILE_CALv1)
			{
				// Reads a single record at index 0 and ignores any later bytes. Fewer than 68
				// bytes makes BitConverter throw.
				FileTypeCalibrationData ftData = new FileTypeCalibrationData(raw_data, index);
				DateTime cal_time = (new DateTime(1970, 1, 1, 0, 0, 0, 0)).ToLocalTime();
				cal_time = cal_time.AddSeconds(ftData.timestamp).ToLocalTime();
				
				CSV.Add("Calibration file");
				CSV.Add("");
				CSV.Add(cal_time.ToString("yyyy-MM-dd H:m:s"));
				// D6 pads the serial to six digits, so 42 prints as 000042.
				CSV.Add(string.Format("Serial no. {0:D6}", ftData.SerialNo));
				CSV.Add("");
				CSV.Add("Gain" + listSep + "Offset" + listSep + "Gain32" + listSep + "Offset32" + listSep + "CJOffset");
				s = string.Format("{0:F4}", ftData.Gain) + listSep;
				s += string.Format("{0:F4}", ftData.Offset) + listSep;
				s += string.Format("{0:F4}", ftData.Gain32) + listSep;
				s += string.Format("{0:F4}", ftData.Offset32) + listSep;
				s += string.Format("{0:F4}", ftData.CJOffset) + listSep;
				CSV.Add(s);
				CSV.Add("");
				CSV.Add("DACLo0" + listSep + "DACHi0" + listSep + "DACLo1" + listSep + "DACHi1" + listSep + "DACLo2" + listSep + "DACHi2" + listSep + "DACLo3" + listSep + "DACHi3" + listSep + "DACLo4" + listSep + "DACHi4");
				s = "";
				for (int i = 0; i < 5; i++)
				{
					s += string.Format("{0:F4}", ftData.DAC_Lo[i]) + listSep;
					s += string.Format("{0:F4}", ftData.DAC_Hi[i]) + listSep;
				}
				CSV.Add(s);
				CSV.Add("");
			}
		}
	}
	/// <summary>
	/// Collects what a read produced: each recovered file plus the raw root and free-table bytes.
	/// </summary>
	public class NanoFileSystemRecoveredFileSystem
	{
		public List<NanoFileSystemRecoveredFile> file_list = new List<NanoFileSystemRecoveredFile>();
		public List<byte> root = new List<byte>();
		public List<byte> free_table = new List<byte>();
	}
	#endregion
}
