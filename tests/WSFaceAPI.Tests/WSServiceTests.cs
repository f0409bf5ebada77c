/*
 * Sends records through a connected test device to each listener and checks both the reply text
 * and what reached kq_jl_temp. A complete record must be answered as success and stored once. A
 * record without a person number must be answered as failure and not stored.
 */
using System;
using Npgsql;
using Xunit;

namespace WSFaceAPI.Tests
{
    public class WSServiceTests
    {
        private static long Stored(string sn, string personId, DateTime recTime)
        {
            // Matches serial, person and exact time, so a record stored with a shifted time counts
            // as 0.
            return Support.Count("SELECT count(*) FROM kq_jl_temp WHERE device_sn = @sn AND person_id = @personId AND rec_time = @recTime",
                new NpgsqlParameter("sn", sn), new NpgsqlParameter("personId", personId), new NpgsqlParameter("recTime", recTime));
        }

        private static long StoredFrom(string sn)
        {
            return Support.Count("SELECT count(*) FROM kq_jl_temp WHERE device_sn = @sn", new NpgsqlParameter("sn", sn));
        }

        [Fact]
        public void PenseesRecordIsStoredAndRecordWithoutPersonRefused()
        {
            Support.StartListeners();
            // A unique serial keeps both counts to this test's rows.
            string sn = "P" + Guid.NewGuid().ToString("N");
            using (Device device = new Device(BLL.Pensees.WSService.port))
            {
                Assert.Equal("{\"cmd\":\"face\",\"code\":0}",
                    device.Send("{\"cmd\":\"face\",\"sn\":\"" + sn + "\",\"personId\":\"1001\",\"time\":\"2026-12-13 08:00:00\"}"));
                // The device's time string is stored unchanged as local wall time.
                Assert.Equal(1, Stored(sn, "1001", new DateTime(2026, 12, 13, 8, 0, 0)));

                Assert.Equal("{\"cmd\":\"face\",\"code\":1}",
                    device.Send("{\"cmd\":\"face\",\"sn\":\"" + sn + "\",\"personId\":\"\",\"time\":\"2026-12-13 08:00:00\"}"));
                // Still 1, so the refused record added no row for this serial.
                Assert.Equal(1, StoredFrom(sn));
            }
        }

        [Fact]
        public void MegViiRecordIsStoredAndRecordWithoutPersonRefused()
        {
            Support.StartListeners();
            string sn = "M" + Guid.NewGuid().ToString("N");
            using (Device device = new Device(BLL.MegVii.WSService.port))
            {
                Assert.Equal("{\"type\":\"recognize\",\"result\":\"ok\"}",
                    device.Send("{\"type\":\"recognize\",\"deviceId\":\"" + sn + "\",\"userId\":\"2001\",\"timestamp\":1765612800}"));
                // The expected time is converted the same way as in ToJl, so it matches in any
                // server time zone.
                Assert.Equal(1, Stored(sn, "2001", DateTimeOffset.FromUnixTimeSeconds(1765612800).LocalDateTime));

                // Here userId is omitted rather than left empty; it maps to null and is refused
                // the same way.
                Assert.Equal("{\"type\":\"recognize\",\"result\":\"fail\"}",
                    device.Send("{\"type\":\"recognize\",\"deviceId\":\"" + sn + "\",\"timestamp\":1765612800}"));
                Assert.Equal(1, StoredFrom(sn));
            }
        }
    }
}
