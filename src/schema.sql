-- 设备上传的识别记录（临时表）
CREATE TABLE IF NOT EXISTS kq_jl_temp (
    id serial PRIMARY KEY,
    vendor varchar(20) NOT NULL,
    device_sn varchar(64) NOT NULL,
    person_id varchar(64) NOT NULL,
    rec_time timestamp NOT NULL
);

-- 正式考勤记录表
CREATE TABLE IF NOT EXISTS kq_jl (
    id serial PRIMARY KEY,
    vendor varchar(20) NOT NULL,
    device_sn varchar(64) NOT NULL,
    person_id varchar(64) NOT NULL,
    rec_time timestamp NOT NULL,
    deal_time timestamp DEFAULT now()
);
