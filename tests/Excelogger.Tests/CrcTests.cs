using RalsaRo;
using Xunit;

public class CrcTests
{
    [Fact]
    public void AppendsLowByteFirstAndLeavesThePreambleOut()
    {
        CRC crc = new CRC();
        byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0, 0 };
        int length = 6;
        crc.Append_CRC(frame, ref length, false);
        Assert.Equal(8, length);
        Assert.Equal(new byte[] { 0xC5, 0xCD }, new[] { frame[6], frame[7] });
        Assert.True(crc.Check_CRC(frame, 8));

        byte[] preamble = { 0xFF, 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0, 0 };
        length = 7;
        crc.Append_CRC(preamble, ref length, true);
        Assert.Equal(new byte[] { 0xC5, 0xCD }, new[] { preamble[7], preamble[8] });

        frame[3] ^= 1;
        Assert.False(crc.Check_CRC(frame, 8));
    }
}
