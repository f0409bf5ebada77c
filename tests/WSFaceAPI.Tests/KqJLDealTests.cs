/*
 * Checks against the configured database that DealKqJl moves every temporary record into kq_jl
 * exactly once and that a repeat run adds nothing.
 */
using System;
using BLL;
using Model;
using Npgsql;
using Xunit;

namespace WSFaceAPI.Tests
{
    public class KqJLDealTests
    {
        [Fact]
        public void DealKqJlMovesEveryRecordOnce()
        {
            // A fresh serial keeps the kq_jl count to this test's two rows.
            string sn = "P" + Guid.NewGuid().ToString("N");
            KqJLDeal.AddJl(new KqJl { Vendor = "Pensees", Sn = sn, PersonId = "1001", RecTime = DateTime.Now });
            KqJLDeal.AddJl(new KqJl { Vendor = "Pensees", Sn = sn, PersonId = "1002", RecTime = DateTime.Now });

            KqJLDeal.DealKqJl();
            Assert.Equal(2, Support.Count("SELECT count(*) FROM kq_jl WHERE device_sn = @sn", new NpgsqlParameter("sn", sn)));
            // The whole temp table must be empty, not just the rows for this serial.
            Assert.Equal(0, Support.Count("SELECT count(*) FROM kq_jl_temp"));

            long moved = Support.Count("SELECT count(*) FROM kq_jl");
            // With the temp table now empty, a second run must leave kq_jl's total unchanged, so
            // no row is copied twice.
            KqJLDeal.DealKqJl();
            Assert.Equal(moved, Support.Count("SELECT count(*) FROM kq_jl"));
        }
    }
}
