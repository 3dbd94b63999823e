/*
 * Checks that the byte JALRAREN.jalraren_calculate_crc returns, stored at index 4 where it starts
 * as zero, makes all the frame's bytes sum to a multiple of 256.
 */
using Xunit;

namespace SH200BL.Tests
{
    public class JALRARENTests
    {
        [Fact]
        public void Checksum_makes_the_frame_sum_to_zero()
        {
            byte[] frame = { 0x0A, 0x1B, 0x2C, 0x3D, 0x00, 0x02, 0x03, 0xFF, 0x80 };
            int sum = 0;

            frame[4] = JALRAREN.jalraren_calculate_crc(frame);
            foreach (byte b in frame) sum += b;
            Assert.Equal(0, sum % 256);
        }
    }
}
