/*
 * Reads a Nano file system out of flash through an IFastFlash device and rebuilds it as a
 * NanoFileSystemRecoveredFileSystem. Upload starts the first read, and every finished read comes
 * back to FinishFastFlashRead. That method runs a state machine on the step field: it follows the
 * root's directory chain, then reads the free table, then reads and converts each file in turn,
 * starting the next read and returning each time. Read bounds, byte buffers and progress counters
 * are fields shared across these callbacks, so SetupMemory must run first, and each Upload resets
 * them. Progress goes out through PropertyChanged and the result goes to the NanoFileSystemFinish
 * callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using FlashInterface;
using RalsaRo;

namespace NanoFileSystem
{
    public class FileSystem : INotifyPropertyChanged
    {
        //**** events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public float Progress1
        {
            get { return progress1; }
        }

        /// <summary>
        /// Reads the flash device's live progress directly, not the progress2 field.
        /// </summary>
        public float Progress2
        {
            get { return _fast_flash.Progress; }
        }

        public string ProgressString
        {
            get
            {
                return progress_string;
            }
            protected set
            {
                progress_string = value;
                OnPropertyChanged("Progress");
            }
        }

        protected IFastFlash _fast_flash;

        protected ushort size;
        /// <summary>
        /// offset counts blocks: the file system starts at byte address offset * block_size, and
        /// the root's own block and erase sizes must equal block_size and erase_size.
        /// </summary>
        protected ushort offset;
        protected ushort block_size;
        protected ushort erase_size;

        protected NanoFileSystemFinish _finish;

        /// <summary>
        /// address and finish_address bound the current flash read, whose length is finish_address
        /// - address.
        /// </summary>
        private int address;
        /// <summary>
        /// Upload replaces both of these starting values before any read.
        /// </summary>
        private int finish_address = 1703936;
        private NanoFileSystemRoot root;
        private NanoFileSystemUploadStatus status;
        /// <summary>
        /// Holds the address of the last root or directory block read; step 5 uses it to bound the
        /// last file when the free table has no set bit.
        /// </summary>
        private int directory_address;

        /// <summary>
        /// binary_file holds the bytes of the current read, while Nano_FS_root gathers the root
        /// block and every chained directory block after it.
        /// </summary>
        private List<byte> binary_file = new List<byte>();
        private List<byte> Nano_FS_root = new List<byte>();
        private List<byte> Nano_FS_freetable = new List<byte>();
        /// <summary>
        /// Holds the file headers in root-entry order; each file's extent runs from its own
        /// block_offset to the next file's.
        /// </summary>
        private List<NanoFileSystemFile> file_info_list = new List<NanoFileSystemFile>();

        private NanoFileSystemRecoveredFileSystem file_system = new NanoFileSystemRecoveredFileSystem();

        /// <summary>
        /// read_count is the total byte length of finished reads and is the main numerator of
        /// progress1.
        /// </summary>
        private int read_count;
        private int file_system_size = 1703936;
        private int file_index;

        /// <summary>
        /// step values: 1 reads root or directory blocks, 2 reads the free table, 5 starts a file
        /// read, 6 stores the read file, 7 finishes.
        /// </summary>
        private int step;
        protected float progress1;
        protected float progress2;

        protected string progress_string = "";

        protected bool cancel_request;

        public FileSystem(IFastFlash FastFlash)
        {
            _fast_flash = FastFlash;
            // Each FastFlashProgress event from the device recomputes progress1 in the handler
            // below.
            _fast_flash.PropertyChanged += this._fast_flash_PropertyChanged;
            status = NanoFileSystemUploadStatus.Idle;
        }

        public void Abort()
        {
            _fast_flash.Abort();
        }

        private void _fast_flash_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "FastFlashProgress"))
            {
                progress2 = _fast_flash.Progress;
                // Adds the completed share of the running read to read_count. Example: read_count
                // 0, a 4096-byte read at progress2 50 and file_system_size 1703936 give 2048 /
                // 1703936 * 100, about 0.12 percent.
                progress1 = (read_count + (progress2 / 100.0f) * (finish_address - address)) / file_system_size * 100;

                OnPropertyChanged("FileSystemProgress");
            }
        }

        /// <summary>
        /// Must be called before Upload, which takes its start address and read length from these
        /// values.
        /// </summary>
        public void SetupMemory(ushort Size, ushort Offset, ushort BlockSize, ushort EraseSize)
        {
            size = Size;
            offset = Offset;
            block_size = BlockSize;
            erase_size = EraseSize;
        }

        public void Upload(NanoFileSystemFinish finish)
        {
            step = 1;
            cancel_request = false;
            ProgressString = "Reading file system root...";

            _finish = finish;
            // Example: offset 4 and block_size 256 start the read at byte 1024, and the first read
            // is erase_size bytes long.
            address = offset * block_size;
            directory_address = address;
            finish_address = address + erase_size;

            read_count = 0;
            file_system_size = 1703936;
            file_index = 0;

            status = NanoFileSystemUploadStatus.Reading;

            // The same file_system object goes to every successful finish callback, so it is
            // emptied here for the new upload.
            file_system.free_table.Clear();
            file_system.root.Clear();
            file_system.file_list.Clear();
            binary_file.Clear();
            Nano_FS_root.Clear();
            file_info_list.Clear();

            // The read's result arrives at FinishFastFlashRead with step 1.
            _fast_flash.SetupFastFlashRead(address, finish_address - address, FinishFastFlashRead);
            progress1 = 0;
            progress2 = 0;
        }

        private void FinishFastFlashRead(byte[] Data, FastFlashEventArgs Args)
        {
            #region Abort
            // An aborted read ends the upload with status Aborted and a null sender.
            if (Args.Status == Interface_Status.StatusAborted)
            {
                status = NanoFileSystemUploadStatus.Aborted;
                _finish?.Invoke(null, new NanoFileSystemEventArgs(status));
                return;
            }
            #endregion

            bool finished_status = false;

            if (Args.Status == Interface_Status.StatusOK)
            {
                // Steps that need no new read (2 into 5, 6 into 5 or 7, and 7) run on in this same
                // callback; any step that starts a read returns and waits for the next callback.
                while (finished_status == false)
                {
                    // Appends this callback's Data on every pass of the loop, so the steps that
                    // read binary_file clear it first.
                    binary_file.AddRange(Data);

                    #region Read Nano File System Root
                    if (step == 1)
                    {
                        Nano_FS_root.AddRange(binary_file);

                        read_count += (finish_address - address);
                        // The finished read now counts in read_count, so none of it is left in
                        // progress2.
                        progress2 = 0;
                        progress1 = (read_count + (progress2 / 100.0f) * (finish_address - address)) / file_system_size * 100;
                        OnPropertyChanged("FileSystemProgress");

                        binary_file.Clear();

                        // Parsed again from the first accumulated bytes, so every chained read
                        // checks the first root block once more.
                        root = new NanoFileSystemRoot(Nano_FS_root.ToArray(), 0);

                        if (!root.IsValid())
                        {
                            status = NanoFileSystemUploadStatus.RootError;
                            ProgressString = "Failed to upload";
                            _finish?.Invoke(null, new NanoFileSystemEventArgs(status));

                            return;
                        }

                        // The root's geometry must match the values given to SetupMemory, or the
                        // upload fails.
                        if ((root.erase_size != erase_size) || (root.block_size != block_size))
                        {
                            status = NanoFileSystemUploadStatus.RootError;
                            ProgressString = "Failed to upload";
                            _finish?.Invoke(null, new NanoFileSystemEventArgs(status));

                            return;
                        }

                        // The last 32-byte entry of the gathered bytes decides whether another
                        // directory block follows.
                        NanoFileSystemHeader header = new NanoFileSystemHeader(Nano_FS_root.ToArray(), Nano_FS_root.Count - 32);
                        if (header.filetype == (ushort)NanoFileSystemFileType.NANO_FS_FILE_DIRECTORY)
                        {
                            NanoFileSystemDirectory dir
                                = new NanoFileSystemDirectory(Nano_FS_root.ToArray(), Nano_FS_root.Count - 32);
                            // The modulo keeps the address inside block_size * block_count.
                            // Example: block_offset 5, block_count 100, block_size 256 give 26880
                            // % 25600 = 1280.
                            address = (((dir.block_offset + root.block_count) * root.block_size) % (root.block_size * root.block_count));
                            directory_address = address;

                            finish_address = address + root.erase_size;

                            // Drops the link entry so the next block's entries follow straight
                            // after the earlier ones.
                            Nano_FS_root.RemoveRange(Nano_FS_root.Count - 32, 32);

                            _fast_flash.SetupFastFlashRead(address, finish_address - address, FinishFastFlashRead);
                            step = 1;

                            return;
                        }
                        else
                        {
                            file_system.root = Nano_FS_root;

                            // Free table bytes are block_count / 8 rounded up, then rounded up to
                            // whole erase sizes. Example: 100 blocks need 13 bytes, which is one
                            // 4096-byte erase size.
                            int freetable_size = root.block_count / 8;
                            if ((root.block_count % 8) != 0) { freetable_size++; }
                            int erase_sizes = freetable_size / root.erase_size;
                            if ((freetable_size % root.erase_size) != 0) { erase_sizes++; }

                            // The free table is read one erase size past the file system start.
                            address = offset * root.block_size + root.erase_size;
                            finish_address = address + erase_sizes * root.erase_size;

                            _fast_flash.SetupFastFlashRead(address, finish_address - address, FinishFastFlashRead);
                            step = 2;
                            return;
                        }
                    }
                    #endregion

                    #region Read Nano File System Free Table
                    if (step == 2)
                    {
                        // Set before the work below so the same pass goes on into step 5.
                        step = 5;

                        Nano_FS_freetable = new List<byte>(binary_file);

                        file_system.free_table = Nano_FS_freetable;

                        root = new NanoFileSystemRoot(Nano_FS_root.ToArray(), 0);
                        bool first_free_found = false;
                        int free_index = 0;
                        for (; free_index < root.block_count; free_index++)
                        {
                            // Block i maps to byte i / 8, bit i % 8. Example: block 10 tests byte
                            // 1 with mask 4.
                            if ((Nano_FS_freetable[free_index / 8] & (1 << (free_index % 8))) != 0)
                            {
                                first_free_found = true;
                                break;
                            }
                        }

                        // file_system_size, the divisor of progress1, becomes the bytes up to the
                        // first block whose bit is set.
                        if (first_free_found == false)
                        {
                            file_system_size = 6656 * root.block_size;
                        }
                        else
                        {
                            file_system_size = free_index * root.block_size;
                        }

                        binary_file.Clear();

                        // Entry 0 is the root itself, so file headers start at the second 32-byte
                        // entry and end at the first EMPTY or INVALID type.
                        int file_header_index = 1;
                        while (true)
                        {
                            NanoFileSystemHeader header = new NanoFileSystemHeader(Nano_FS_root.ToArray(), file_header_index * 32);

                            if ((header.filetype == (ushort)NanoFileSystemFileType.NANO_FS_FILE_EMPTY) || (header.filetype == (ushort)NanoFileSystemFileType.NANO_FS_FILE_INVALID))
                            {
                                break;
                            }
                            NanoFileSystemFile file = new NanoFileSystemFile(Nano_FS_root.ToArray(), file_header_index * 32);

                            file_info_list.Add(file);

                            file_header_index++;
                        }
                    }
                    #endregion

                    #region Read Nano File System Files
                    if (step == 5)
                    {
                        // Set before the read starts so the next callback stores this file's
                        // bytes.
                        step = 6;

                        ProgressString = "Reading file " + (file_index + 1) + "/" + file_info_list.Count;

                        // With no files, step 7 runs on the next pass and the upload completes
                        // with an empty file list.
                        if (file_info_list.Count < 1)// nothing to do
                        {
                            step = 7;
                            continue;
                        }

                        root = new NanoFileSystemRoot(Nano_FS_root.ToArray(), 0);

                        binary_file.Clear();

                        address = file_info_list[file_index].block_offset * root.block_size;

                        // Every file except the last ends where the next file's blocks begin.
                        if (file_info_list.Count > file_index + 1)
                        {
                            finish_address = file_info_list[file_index + 1].block_offset * root.block_size;
                        }
                        else
                        {
                            // find used area

                            int first_free_index = 0;
                            bool first_free_found = false;

                            // Stops at the first set bit, with first_free_index one past it.
                            // Example: bit 10 set, root.block_offset 2, block_size 256 give (11 +
                            // 2) * 256 = 3328.
                            for (int index = 0; index < root.block_count; index++)
                            {
                                if ((Nano_FS_freetable[index / 8] & (1 << (index % 8))) == 0)
                                {
                                    first_free_index = index + 1;
                                }
                                else
                                {
                                    first_free_index = index + 1;
                                    first_free_found = true;
                                    break;
                                }
                            }
                            if (first_free_found == true)
                            {
                                finish_address = (first_free_index + root.block_offset) * root.block_size;
                            }
                            else
                            {
                                // If no directory block was followed, the end comes from the
                                // 16-bit value at byte 24 of the root, counted in blocks;
                                // otherwise the last directory block bounds the file.
                                if (directory_address == (offset * block_size))
                                {
                                    finish_address = (offset * block_size) + BitConverter.ToUInt16(Nano_FS_root.ToArray(), 24) * block_size;
                                }
                                else
                                {
                                    finish_address = directory_address;
                                }
                            }
                        }

                        // Returns here; the next callback enters with step 6 and this file's
                        // bytes.
                        _fast_flash.SetupFastFlashRead(address, finish_address - address, FinishFastFlashRead);

                        return;
                    }
                    #endregion

                    #region extract files

                    if (step == 6)
                    {
                        // Adds the finished file read to read_count, keeping progress1 in step
                        // with the bytes read.
                        read_count += (finish_address - address);
                        // The finished read now counts in read_count, so none of it is left in
                        // progress2.
                        progress2 = 0;
                        progress1 = (read_count + (progress2 / 100.0f) * (finish_address - address)) / file_system_size * 100;
                        OnPropertyChanged("FileSystemProgress");

                        NanoFileSystemRecoveredFile recovered_file
                            = new NanoFileSystemRecoveredFile(file_info_list[file_index].name,
                            (NanoFileSystemFileType)file_info_list[file_index].filetype);

                        // The recovered file's data is exactly the bytes of its single read.
                        recovered_file.SetData(binary_file);

                        recovered_file.ConvertToCSV();

                        file_system.file_list.Add(recovered_file);

                        file_index++;

                        // Goes back to step 5 for the next file, or on to step 7 after the last
                        // one.
                        if (file_index >= file_info_list.Count)
                        {
                            step = 7;
                        }
                        else
                        {
                            step = 5;
                        }
                        
                    }
                    else if (step == 7)
                    {
                        ProgressString = "Complete";
                        finished_status = true;
                    }
                    #endregion
                }   // end while (!finished_status)

                // Reached only when step 7 ends the loop, and it hands over the filled
                // file_system.
                status = NanoFileSystemUploadStatus.Complete;
                _finish?.Invoke(file_system, new NanoFileSystemEventArgs(status));
            }
            else
            {
                // Any status other than StatusOK or StatusAborted is treated as a communications
                // error.
                status = NanoFileSystemUploadStatus.CommunicationsError;
                _finish?.Invoke(null, new NanoFileSystemEventArgs(status));
            }
        }
    }
}
