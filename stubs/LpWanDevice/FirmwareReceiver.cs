// Part of the LPWAN module stand-in: receives a firmware upload (DFU) page by page, as the
// configurator's firmware file update sends it, and checks the file's CRC-32.
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;
using DFUStatus = Syretec.Mercury.LpWan.Protocol.FirmwareReceiveParams.FU_STATE_RSP_Params.DFUStatus;
using DFUError = Syretec.Mercury.LpWan.Protocol.FirmwareReceiveParams.FU_STATE_RSP_Params.DFUError;

namespace LpWanDevice
{
    public sealed class FirmwareReceiver
    {
        private static readonly int[] PageSizes = { 32, 64, 128, 192, 256, 512, 1024, 2048, 4096, 8192 };

        private uint _fileSize, _fileCrc;
        private int _pageSize;

        public DFUStatus Status { get; private set; } = DFUStatus.IDLE;
        public DFUError Error { get; private set; }
        public Dictionary<uint, byte[]> Pages { get; } = new Dictionary<uint, byte[]>();
        /// <summary>The file the pages make up, once complete.</summary>
        public byte[] File { get; private set; }

        private int PageCount => _pageSize == 0 ? 0 : (int)((_fileSize + _pageSize - 1) / _pageSize);

        public FirmwareReceiveParams Handle(FirmwareDataParams request)
        {
            switch (request.RequestType)
            {
                case FirmwareRequestType.FU_KILL_REQ:
                    Status = DFUStatus.IDLE;
                    Pages.Clear();
                    break;
                case FirmwareRequestType.FU_INIT_REQ:
                    _fileSize = request.FU_INIT_REQ.FileSize;
                    _fileCrc = request.FU_INIT_REQ.FileCRC;
                    _pageSize = PageSizes[(int)request.FU_INIT_REQ.PageSize];
                    Pages.Clear();
                    File = null;
                    Status = DFUStatus.RECEIVING;
                    break;
                case FirmwareRequestType.FU_DATA:
                    if (Status != DFUStatus.RECEIVING) break;
                    Pages[request.FU_DATA.PageIndex] = request.FU_DATA.PageData;
                    if (Pages.Count == PageCount) Check();
                    break;
                case FirmwareRequestType.FU_EXEC_REQ:
                    if (Status == DFUStatus.COMPLETE) Status = DFUStatus.UPGRADE;
                    break;
                case FirmwareRequestType.FU_MISS_REQ:
                    var missing = Enumerable.Range(0, PageCount).Select(i => (uint)i).Where(i => !Pages.ContainsKey(i)).ToArray();
                    return new FirmwareReceiveParams
                    {
                        RequestType = FirmwareRequestType.FU_MISS_LIST,
                        FU_MISS_LIST = new FirmwareReceiveParams.FU_MISS_LIST_Params { ReceivedPagesCount = (uint)Pages.Count, PagesNumbers = missing }
                    };
            }
            return new FirmwareReceiveParams
            {
                RequestType = FirmwareRequestType.FU_STATE_RSP,
                FU_STATE_RSP = new FirmwareReceiveParams.FU_STATE_RSP_Params { Status = Status, FileCRC = _fileCrc, ReceivedPagesCount = (uint)Pages.Count, ErrorCode = Error }
            };
        }

        private void Check()
        {
            var file = Pages.OrderBy(p => p.Key).SelectMany(p => p.Value).Take((int)_fileSize).ToArray();
            uint crc = Syretec.Types.Utils.Crc32(file, 0, file.Length) ^ 0xFFFFFFFF;
            if (file.Length == _fileSize && crc == _fileCrc)
            {
                File = file;
                Status = DFUStatus.COMPLETE;
            }
            else
            {
                Error = DFUError.CRC;
                Status = DFUStatus.EXCEPTION;
            }
        }
    }
}
