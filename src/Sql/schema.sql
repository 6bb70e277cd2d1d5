-- AccompanyPC database: tables, stored procedures (under the names the program calls) and the seed rows
-- a fresh install needs. Written in MariaDB's dialect: on this machine MariaDB serves it to the program
-- through the SQL Server stand-in in stubs/StandIns (which turns the program's T-SQL into MariaDB's).
-- Procedure parameters carry the names the program uses (without '@'), so column references inside the
-- bodies are always qualified with a table alias.
SET NAMES utf8mb4;

-- ==========================================================================================
-- Start: app version, settings, company tree, staff users, code lists
-- ==========================================================================================

CREATE TABLE AC_AppVersion (
    version INT NOT NULL
);

-- aes_key: the key the program's AES class encrypts stored resident and phone numbers with;
-- sign-in hands it to the program as pw_pun.
CREATE TABLE AC_AppConfig (
    aes_key VARCHAR(100) NOT NULL
);

-- The company tree: level 0 본사(그룹) > 1 센타 > 2 지사 > 3 회원사, p_id the parent's co_id.
CREATE TABLE ACCo_Company (
    co_id INT AUTO_INCREMENT PRIMARY KEY,
    p_id INT NOT NULL DEFAULT 0,
    level INT NOT NULL,
    co_name VARCHAR(100) NOT NULL,
    active INT NOT NULL DEFAULT 1,
    del CHAR(1) NOT NULL DEFAULT 'F',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    -- company details: contact, charges and times, commission rates, bill keys
    call_group INT NOT NULL DEFAULT 0,
    business_number VARCHAR(20) NOT NULL DEFAULT '',
    ceo VARCHAR(50) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    fax VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    photo_url VARCHAR(300) NOT NULL DEFAULT '',
    call_money INT NOT NULL DEFAULT 0,
    base_charge INT NOT NULL DEFAULT 0,
    base_time INT NOT NULL DEFAULT 0,
    over_charge INT NOT NULL DEFAULT 0,
    over_time INT NOT NULL DEFAULT 0,
    add_charge INT NOT NULL DEFAULT 0,
    add_time INT NOT NULL DEFAULT 0,
    commission INT NOT NULL DEFAULT 0,
    manager_commission_rate FLOAT NOT NULL DEFAULT 0,
    with_holding_tex FLOAT NOT NULL DEFAULT 0,
    bill_encodekey VARCHAR(200) NOT NULL DEFAULT '',
    bill_mid VARCHAR(50) NOT NULL DEFAULT '',
    bill_cancelpwd VARCHAR(50) NOT NULL DEFAULT '',
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    update_dt DATETIME NOT NULL DEFAULT NOW()
);

-- For every company: the group/center/jisa/member ids and names on its path (0 and '' where absent).
CREATE VIEW ACCo_Company_Path AS
SELECT c.co_id,
       CASE 0 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id WHEN p2.level THEN p2.co_id WHEN p3.level THEN p3.co_id ELSE 0 END AS co_group_id,
       CASE 0 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name WHEN p2.level THEN p2.co_name WHEN p3.level THEN p3.co_name ELSE '' END AS co_group_name,
       CASE 1 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id WHEN p2.level THEN p2.co_id ELSE 0 END AS co_center_id,
       CASE 1 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name WHEN p2.level THEN p2.co_name ELSE '' END AS co_center_name,
       CASE 2 WHEN c.level THEN c.co_id WHEN p1.level THEN p1.co_id ELSE 0 END AS co_jisa_id,
       CASE 2 WHEN c.level THEN c.co_name WHEN p1.level THEN p1.co_name ELSE '' END AS co_jisa_name,
       CASE 3 WHEN c.level THEN c.co_id ELSE 0 END AS co_member_id,
       CASE 3 WHEN c.level THEN c.co_name ELSE '' END AS co_member_name
FROM ACCo_Company c
LEFT JOIN ACCo_Company p1 ON p1.co_id = c.p_id
LEFT JOIN ACCo_Company p2 ON p2.co_id = p1.p_id
LEFT JOIN ACCo_Company p3 ON p3.co_id = p2.p_id;

CREATE TABLE AC_AppCo_Role (
    role_id INT PRIMARY KEY,
    role_name VARCHAR(50) NOT NULL
);

CREATE TABLE AC_AppCo_UserState (
    state INT PRIMARY KEY,
    state_name VARCHAR(50) NOT NULL
);

CREATE TABLE AC_AppCo_User (
    user_id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    login_id VARCHAR(50) NOT NULL UNIQUE,
    login_pw VARCHAR(100) NOT NULL,
    role_id INT NOT NULL DEFAULT 0,
    state INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    user_key VARCHAR(40) NOT NULL DEFAULT (REPLACE(UUID(), '-', '')),
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- type: OS 배차 단계 (order steps), CL 취소 사유 (cancel reasons)
CREATE TABLE ACCo_CommonCode (
    type VARCHAR(10) NOT NULL,
    seq INT NOT NULL,
    name VARCHAR(100) NOT NULL,
    PRIMARY KEY (type, seq)
);

DELIMITER //

CREATE PROCEDURE AC_AppVersionList()
BEGIN
    SELECT v.version FROM AC_AppVersion v ORDER BY v.version DESC LIMIT 1;
END //

-- A row only for a right login id and password; check_pw is then true.
CREATE PROCEDURE AC_AppUserLogin(IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN pun VARCHAR(100))
BEGIN
    DECLARE check_pw BOOLEAN DEFAULT TRUE;
    SELECT u.co_id, p.co_group_id, p.co_group_name, p.co_center_id, p.co_center_name,
           p.co_jisa_id, p.co_jisa_name, p.co_member_id, p.co_member_name,
           u.user_id, u.login_id, u.state, IFNULL(s.state_name, '') AS state_name, u.user_name,
           u.address, u.address_detail, u.email, u.tel, u.role_id, IFNULL(r.role_name, '') AS role_name,
           check_pw AS check_pw, DATE_FORMAT(u.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, u.user_key,
           (SELECT c.aes_key FROM AC_AppConfig c LIMIT 1) AS pw_pun
    FROM AC_AppCo_User u
    JOIN ACCo_Company_Path p ON p.co_id = u.co_id
    LEFT JOIN AC_AppCo_UserState s ON s.state = u.state
    LEFT JOIN AC_AppCo_Role r ON r.role_id = u.role_id
    WHERE u.login_id = login_id AND u.login_pw = login_pw;
END //

CREATE PROCEDURE ACCo_CommonCode_Select()
BEGIN
    SELECT c.type, c.seq, c.name FROM ACCo_CommonCode c ORDER BY c.type, c.seq;
END //

DELIMITER ;

INSERT INTO AC_AppVersion (version) VALUES (1);
INSERT INTO AC_AppConfig (aes_key) VALUES ('AccompanyPC-local-key');

INSERT INTO ACCo_Company (co_id, p_id, level, co_name) VALUES
    (1, 0, 0, '동행본사'),
    (2, 1, 1, '서울센타'),
    (3, 2, 2, '강남지사'),
    (4, 3, 3, '강남회원사');

INSERT INTO AC_AppCo_Role (role_id, role_name) VALUES (0, '선택'), (1, '상담원'), (2, '접수자'), (3, '관리자');
INSERT INTO AC_AppCo_UserState (state, state_name) VALUES (0, '대기'), (1, '啟用'), (2, '정지'), (3, '탈퇴'), (4, '삭제');

INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, role_id, state, user_name, tel, email) VALUES
    (4, 'admin@example.com', 'admin1234', 3, 1, '관리자', '01000000000', 'admin@example.com');

INSERT INTO ACCo_CommonCode (type, seq, name) VALUES
    ('OS', 1, '배차완료'), ('OS', 2, '출발'), ('OS', 3, '도착'), ('OS', 4, '동행시작'), ('OS', 5, '동행종료'),
    ('CL', 1, '고객요청'), ('CL', 2, '매니저없음'), ('CL', 3, '중복접수'), ('CL', 4, '기타');

-- ==========================================================================================
-- Shared tables: orders, guests, patients, billing keys, managers, order steps, payment log, money history
-- ==========================================================================================

-- Codes used across these tables (the program's own enums):
--   ACCo_Order.state      = ACCoOrder.OrderState: 0 대기, 1 접수, 2 배정, 3 시작, 4 정산, 5 종료, 6 취소, 7 문의
--   ACCo_Order.order_type = OrderType: 1 병원동행, 2 귀가동행, 3 팻케어, 4 기타
--   CO_MANAGER.state      = ManagerState: 0 신청, 1 인증, 2 반려, 3 대기, 4 퇴사
--   card result codes: '0000' approved; '' not yet paid.
-- Texts the program sends as dates stay text: accompany_dt 'yyyy-MM-dd', times 'HH:mm' (24 h).
-- Phone numbers are stored as the program sends them (guest/patient: digits without dashes, plain, since
-- Guest.tel is matched with LIKE); columns the readers decrypt with AES.DecryptText (which gives plain text
-- back unchanged) are wide enough for the Base64 cipher text: CO_MANAGER.tel/jumin_no, card_app_no.

-- Orders (접수/배차): one row per order; the columns follow ACCo_order_Register's 60 arguments.
-- dateN = when the order last entered state N (filled by the triggers below unless the statement sets it);
-- update_dt moves on every change (ACCo_Order_Select polls it).
CREATE TABLE ACCo_Order (
    order_id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    order_type INT NOT NULL DEFAULT 1,
    state INT NOT NULL DEFAULT 0,
    order_step VARCHAR(100) NOT NULL DEFAULT '',          -- last OS step name (ACCo_CommonCode)
    cancel_type VARCHAR(100) NOT NULL DEFAULT '',         -- CL cancel reason name
    guest_id INT NOT NULL DEFAULT 0,
    guest_name VARCHAR(50) NOT NULL DEFAULT '',
    guest_tel VARCHAR(200) NOT NULL DEFAULT '',
    patient_id INT NOT NULL DEFAULT 0,
    patient_name VARCHAR(50) NOT NULL DEFAULT '',
    patient_gender VARCHAR(10) NOT NULL DEFAULT '',
    patient_weight INT NOT NULL DEFAULT 0,
    patient_birthyear INT NOT NULL DEFAULT 0,
    patient_relationship VARCHAR(50) NOT NULL DEFAULT '',
    patient_tel VARCHAR(200) NOT NULL DEFAULT '',
    patient_fall_3month BOOLEAN NOT NULL DEFAULT FALSE,
    patient_past_history BOOLEAN NOT NULL DEFAULT FALSE,
    patient_assistive_device VARCHAR(200) NOT NULL DEFAULT '',
    accompany_dt VARCHAR(10) NOT NULL DEFAULT '',
    accompany_time_start VARCHAR(10) NOT NULL DEFAULT '',
    accompany_time_end VARCHAR(10) NOT NULL DEFAULT '',
    hospital_address VARCHAR(200) NOT NULL DEFAULT '',
    hospital_detail VARCHAR(200) NOT NULL DEFAULT '',
    hospital_lat DOUBLE NOT NULL DEFAULT 0,
    hospital_lng DOUBLE NOT NULL DEFAULT 0,
    meeting_address VARCHAR(200) NOT NULL DEFAULT '',
    meeting_detail VARCHAR(200) NOT NULL DEFAULT '',
    meeting_lat DOUBLE NOT NULL DEFAULT 0,
    meeting_lng DOUBLE NOT NULL DEFAULT 0,
    return_address VARCHAR(200) NOT NULL DEFAULT '',
    return_detail VARCHAR(200) NOT NULL DEFAULT '',
    return_lat DOUBLE NOT NULL DEFAULT 0,
    return_lng DOUBLE NOT NULL DEFAULT 0,
    treatment_room BOOLEAN NOT NULL DEFAULT FALSE,        -- true 입원, false 외래
    significant VARCHAR(1000) NOT NULL DEFAULT '',
    manager_gender VARCHAR(10) NOT NULL DEFAULT '',       -- wished gender of the manager
    manager_id INT NOT NULL DEFAULT 0,                    -- 0 = not assigned
    manager_name VARCHAR(50) NOT NULL DEFAULT '',
    one_way BOOLEAN NOT NULL DEFAULT FALSE,
    -- base charge and its payment (cash, transfer, point, card)
    cost INT NOT NULL DEFAULT 0,
    commission INT NOT NULL DEFAULT 0,
    withholding_tex INT NOT NULL DEFAULT 0,
    other_expense_type VARCHAR(50) NOT NULL DEFAULT '',
    other_expense INT NOT NULL DEFAULT 0,
    final_deposit INT NOT NULL DEFAULT 0,                 -- 송금액
    pay_cash INT NOT NULL DEFAULT 0,
    pay_transfer INT NOT NULL DEFAULT 0,
    pay_point INT NOT NULL DEFAULT 0,
    pay_card INT NOT NULL DEFAULT 0,
    pay_card_tid VARCHAR(100) NOT NULL DEFAULT '',
    pay_card_app_no VARCHAR(200) NOT NULL DEFAULT '',
    pay_card_result VARCHAR(20) NOT NULL DEFAULT '',
    pay_card_result_msg VARCHAR(200) NOT NULL DEFAULT '',
    -- added charge (추가요금) and its payment
    add_cost INT NOT NULL DEFAULT 0,
    add_commission INT NOT NULL DEFAULT 0,
    add_withholding_tex INT NOT NULL DEFAULT 0,
    add_other_expense_type VARCHAR(50) NOT NULL DEFAULT '',
    add_other_expense INT NOT NULL DEFAULT 0,
    add_final_deposit INT NOT NULL DEFAULT 0,
    add_pay_cash INT NOT NULL DEFAULT 0,
    add_pay_transfer INT NOT NULL DEFAULT 0,
    add_pay_point INT NOT NULL DEFAULT 0,
    add_pay_card INT NOT NULL DEFAULT 0,
    add_pay_card_tid VARCHAR(100) NOT NULL DEFAULT '',
    add_pay_card_app_no VARCHAR(200) NOT NULL DEFAULT '',
    add_pay_card_result VARCHAR(20) NOT NULL DEFAULT '',
    add_pay_card_result_msg VARCHAR(200) NOT NULL DEFAULT '',
    date0 DATETIME NULL, date1 DATETIME NULL, date2 DATETIME NULL, date3 DATETIME NULL,
    date4 DATETIME NULL, date5 DATETIME NULL, date6 DATETIME NULL, date7 DATETIME NULL,
    user_id INT NOT NULL DEFAULT 0,                       -- staff user who registered it
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    update_dt DATETIME NOT NULL DEFAULT NOW() ON UPDATE NOW(),
    KEY ix_order_co (co_id, update_dt),
    KEY ix_order_guest (guest_id),
    KEY ix_order_manager (manager_id, accompany_dt)
);

DELIMITER //
CREATE TRIGGER ACCo_Order_State_Dt_Insert BEFORE INSERT ON ACCo_Order FOR EACH ROW
BEGIN
    SET NEW.date0 = IF(NEW.state = 0 AND NEW.date0 IS NULL, NOW(), NEW.date0),
        NEW.date1 = IF(NEW.state = 1 AND NEW.date1 IS NULL, NOW(), NEW.date1),
        NEW.date2 = IF(NEW.state = 2 AND NEW.date2 IS NULL, NOW(), NEW.date2),
        NEW.date3 = IF(NEW.state = 3 AND NEW.date3 IS NULL, NOW(), NEW.date3),
        NEW.date4 = IF(NEW.state = 4 AND NEW.date4 IS NULL, NOW(), NEW.date4),
        NEW.date5 = IF(NEW.state = 5 AND NEW.date5 IS NULL, NOW(), NEW.date5),
        NEW.date6 = IF(NEW.state = 6 AND NEW.date6 IS NULL, NOW(), NEW.date6),
        NEW.date7 = IF(NEW.state = 7 AND NEW.date7 IS NULL, NOW(), NEW.date7);
END //
CREATE TRIGGER ACCo_Order_State_Dt_Update BEFORE UPDATE ON ACCo_Order FOR EACH ROW
BEGIN
    IF NEW.state <> OLD.state THEN
        SET NEW.date0 = IF(NEW.state = 0 AND NEW.date0 <=> OLD.date0, NOW(), NEW.date0),
            NEW.date1 = IF(NEW.state = 1 AND NEW.date1 <=> OLD.date1, NOW(), NEW.date1),
            NEW.date2 = IF(NEW.state = 2 AND NEW.date2 <=> OLD.date2, NOW(), NEW.date2),
            NEW.date3 = IF(NEW.state = 3 AND NEW.date3 <=> OLD.date3, NOW(), NEW.date3),
            NEW.date4 = IF(NEW.state = 4 AND NEW.date4 <=> OLD.date4, NOW(), NEW.date4),
            NEW.date5 = IF(NEW.state = 5 AND NEW.date5 <=> OLD.date5, NOW(), NEW.date5),
            NEW.date6 = IF(NEW.state = 6 AND NEW.date6 <=> OLD.date6, NOW(), NEW.date6),
            NEW.date7 = IF(NEW.state = 7 AND NEW.date7 <=> OLD.date7, NOW(), NEW.date7);
    END IF;
END //
DELIMITER ;

-- One order row exactly as SQLRepo.setOrderInfo (and SelectOrderInfo) reads it: for ACCo_Order_Select,
-- ACCo_Order_Select_one, ACCo_Report_Select2, ACCo_Order_Previous_Select1, ACCo_order_select_byGuestId
-- (SELECT v.* FROM ACCo_Order_View v WHERE ...). Text where read with GetString (the two patient flags as
-- 'True'/'False', which GetString and Boolean.Parse both take), dateN 'yyyy-MM-dd HH:mm:ss' or ''.
CREATE VIEW ACCo_Order_View AS
SELECT o.co_id, IFNULL(c.co_name, '') AS co_name, o.order_id, o.order_type,
       CASE o.order_type WHEN 1 THEN '병원동행' WHEN 2 THEN '귀가동행' WHEN 3 THEN '팻케어' WHEN 4 THEN '기타' ELSE '' END AS order_type_name,
       o.state, o.order_step, o.cancel_type,
       CASE o.state WHEN 0 THEN '대기' WHEN 1 THEN '접수' WHEN 2 THEN '배정' WHEN 3 THEN '시작' WHEN 4 THEN '정산'
                    WHEN 5 THEN '종료' WHEN 6 THEN '취소' WHEN 7 THEN '문의' ELSE '' END AS state_name,
       o.guest_id, o.guest_name, o.guest_tel,
       o.patient_id, o.patient_name, o.patient_gender, o.patient_relationship, o.patient_weight,
       IF(o.patient_birthyear > 0, YEAR(CURDATE()) - o.patient_birthyear, 0) AS patient_age,
       o.patient_birthyear, o.patient_tel,
       IF(o.patient_fall_3month, 'True', 'False') AS patient_fall_3month,
       IF(o.patient_past_history, 'True', 'False') AS patient_past_history,
       o.patient_assistive_device, o.significant, o.accompany_dt, o.accompany_time_start, o.accompany_time_end,
       o.hospital_address, o.hospital_detail, o.hospital_lat, o.hospital_lng,
       o.meeting_address, o.meeting_detail, o.meeting_lat, o.meeting_lng,
       o.return_address, o.return_detail, o.return_lat, o.return_lng,
       o.treatment_room, o.manager_gender, o.manager_id, o.manager_name, o.one_way,
       o.cost, o.commission, o.withholding_tex, o.other_expense_type, o.other_expense, o.final_deposit,
       o.pay_cash, o.pay_transfer, o.pay_card, o.pay_card_tid, o.pay_card_app_no, o.pay_card_result,
       o.pay_card_result_msg, o.pay_point,
       o.add_cost, o.add_commission, o.add_withholding_tex, o.add_other_expense_type, o.add_other_expense,
       o.add_final_deposit, o.add_pay_cash, o.add_pay_transfer, o.add_pay_card, o.add_pay_card_tid,
       o.add_pay_card_app_no, o.add_pay_card_result, o.add_pay_card_result_msg, o.add_pay_point,
       IFNULL(DATE_FORMAT(o.date0, '%Y-%m-%d %H:%i:%s'), '') AS date0,
       IFNULL(DATE_FORMAT(o.date1, '%Y-%m-%d %H:%i:%s'), '') AS date1,
       IFNULL(DATE_FORMAT(o.date2, '%Y-%m-%d %H:%i:%s'), '') AS date2,
       IFNULL(DATE_FORMAT(o.date3, '%Y-%m-%d %H:%i:%s'), '') AS date3,
       IFNULL(DATE_FORMAT(o.date4, '%Y-%m-%d %H:%i:%s'), '') AS date4,
       IFNULL(DATE_FORMAT(o.date5, '%Y-%m-%d %H:%i:%s'), '') AS date5,
       IFNULL(DATE_FORMAT(o.date6, '%Y-%m-%d %H:%i:%s'), '') AS date6,
       IFNULL(DATE_FORMAT(o.date7, '%Y-%m-%d %H:%i:%s'), '') AS date7,
       o.user_id, o.user_name, o.reg_dt, o.update_dt
FROM ACCo_Order o
LEFT JOIN ACCo_Company c ON c.co_id = o.co_id;

-- The order columns ManagerRepo.GetManagerScheduleList selects (STATE as text: it reads it with GetString).
CREATE VIEW PT_REQ_ORDER_BASIC AS
SELECT o.order_id AS ORDER_ID, CAST(o.state AS CHAR) AS STATE, o.accompany_dt AS ACCOMPANY_DT,
       o.accompany_time_start AS ACCOMPANY_TIME_START, o.accompany_time_end AS ACCOMPANY_TIME_END,
       o.manager_id AS MANAGER_ID, o.co_id AS CO_ID
FROM ACCo_Order o;

-- Order step history (배차 단계): one row per step/state change of an order.
CREATE TABLE ACCo_Order_Step (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    order_id INT NOT NULL,
    state INT NOT NULL DEFAULT 0,
    step VARCHAR(100) NOT NULL DEFAULT '',
    manager_id INT NOT NULL DEFAULT 0,
    manager_name VARCHAR(50) NOT NULL DEFAULT '',
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_step_order (order_id)
);

-- Payments of an order (SQLRepo.BillLogList): log_type = BillPayType name (결제승인 / 승인취소) for card
-- actions, '결제등록' for amounts set by ACCo_Order_Payment_Reg; payment_method = PayCardType name
-- (기본요금 / 추가요금). card_result_cd '0000' = approved; result true when the step succeeded.
CREATE TABLE ACCo_Order_Payment_Log (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL DEFAULT 0,
    guest_id INT NOT NULL DEFAULT 0,
    order_id INT NOT NULL,
    log_type VARCHAR(20) NOT NULL DEFAULT '',
    payment_method VARCHAR(20) NOT NULL DEFAULT '',
    cash INT NOT NULL DEFAULT 0,
    transfer INT NOT NULL DEFAULT 0,
    point INT NOT NULL DEFAULT 0,
    card INT NOT NULL DEFAULT 0,
    card_tid VARCHAR(100) NOT NULL DEFAULT '',
    card_app_no VARCHAR(200) NOT NULL DEFAULT '',
    card_result_cd VARCHAR(20) NOT NULL DEFAULT '',
    card_result_msg VARCHAR(200) NOT NULL DEFAULT '',
    result BOOLEAN NOT NULL DEFAULT FALSE,
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_paylog_order (order_id),
    KEY ix_paylog_guest (co_id, guest_id)
);

-- Guests (보호자), as GuestRepo's inline SQL names them; co_id = the company the guest was taken in for.
CREATE TABLE Guest (
    guest_id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    name VARCHAR(50) NOT NULL DEFAULT '',
    tel VARCHAR(50) NOT NULL DEFAULT '',
    gender VARCHAR(10) NOT NULL DEFAULT '',
    birth VARCHAR(20) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_guest_tel (co_id, tel)
);

-- Patients (수혜자) of a guest, as PatientRepo's inline SQL names them; IsHomeCare 'Y'/'N'.
CREATE TABLE ACCoPatient (
    PatientId INT AUTO_INCREMENT PRIMARY KEY,
    GuestId INT NOT NULL DEFAULT 0,
    GuestTel VARCHAR(50) NOT NULL DEFAULT '',
    Relationship VARCHAR(50) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    Tel VARCHAR(50) NOT NULL DEFAULT '',
    Gender VARCHAR(10) NOT NULL DEFAULT '',
    BirthYear INT NOT NULL DEFAULT 0,
    Age INT NOT NULL DEFAULT 0,
    Weight INT NOT NULL DEFAULT 0,
    RegDt DATETIME NOT NULL DEFAULT NOW(),
    NurseId INT NOT NULL DEFAULT 0,
    IsHomeCare CHAR(1) NOT NULL DEFAULT 'N',
    KEY ix_patient_guest (GuestId)
);

-- Card billing keys (정기결제 카드) of a guest, as the billing service registers them; cardno as it reports
-- it (masked).
CREATE TABLE BillKey (
    NID INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    guest_id INT NOT NULL,
    MID VARCHAR(50) NOT NULL DEFAULT '',
    BID VARCHAR(100) NOT NULL DEFAULT '',
    encodeKey VARCHAR(200) NOT NULL DEFAULT '',
    cancelpwd VARCHAR(50) NOT NULL DEFAULT '',
    CardCI VARCHAR(100) NOT NULL DEFAULT '',
    cardno VARCHAR(200) NOT NULL DEFAULT '',
    cardname VARCHAR(50) NOT NULL DEFAULT '',
    buyername VARCHAR(50) NOT NULL DEFAULT '',
    buyertel VARCHAR(50) NOT NULL DEFAULT '',
    buyeremail VARCHAR(100) NOT NULL DEFAULT '',
    mastercard VARCHAR(20) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_billkey_guest (co_id, guest_id)
);

-- The companies under the names GuestRepo.searchGuest uses: highMarkCorpoartionId [sic] is the parent
-- (p_id), so "ACCo_ID = x OR highMarkCorpoartionId = x" is company x and its direct children.
CREATE VIEW ACCo AS
SELECT c.co_id AS ACCo_ID, c.co_name AS coName, c.p_id AS highMarkCorpoartionId
FROM ACCo_Company c;

-- Care managers (매니저/동행인). co_id = the member company (회원사) the manager belongs to; center/jisa/
-- member ids and names come from ACCo_Company_Path. tel and jumin_no hold what USP_COMANAGER_REG is given
-- (readers decrypt jumin_no, and tel in the calc list, with AES.DecryptText, which passes plain text through).
-- mileage = the deposit balance (적립금); CO_MANAGER_SAVE_MONEY holds its history.
-- login_state/lat/lng/location_dt: the manager app's last reported location.
CREATE TABLE CO_MANAGER (
    manager_id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    state INT NOT NULL DEFAULT 0,
    name VARCHAR(50) NOT NULL DEFAULT '',
    tel VARCHAR(200) NOT NULL DEFAULT '',
    jumin_no VARCHAR(200) NOT NULL DEFAULT '',
    gender VARCHAR(10) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    license_self BOOLEAN NOT NULL DEFAULT FALSE,
    license_nurse BOOLEAN NOT NULL DEFAULT FALSE,
    license_nurse_assistant BOOLEAN NOT NULL DEFAULT FALSE,
    license_social_worker BOOLEAN NOT NULL DEFAULT FALSE,
    license_care_worker BOOLEAN NOT NULL DEFAULT FALSE,
    license_other VARCHAR(200) NOT NULL DEFAULT '',
    insurance_type SMALLINT NOT NULL DEFAULT 0,           -- CbInsuranceType index
    insurance_number VARCHAR(50) NOT NULL DEFAULT '',
    insurance_start VARCHAR(10) NOT NULL DEFAULT '',
    insurance_end VARCHAR(10) NOT NULL DEFAULT '',
    introduce VARCHAR(2000) NOT NULL DEFAULT '',
    photo_url VARCHAR(500) NOT NULL DEFAULT '',
    id_card_url VARCHAR(500) NOT NULL DEFAULT '',
    id_card_face_url VARCHAR(500) NOT NULL DEFAULT '',
    my_face_icon_url VARCHAR(500) NOT NULL DEFAULT '',
    virtual_account_id INT NOT NULL DEFAULT 0,            -- 0 = none issued
    virtual_account_bank VARCHAR(50) NOT NULL DEFAULT '',
    virtual_account_name VARCHAR(100) NOT NULL DEFAULT '', -- the virtual account number
    withdrawal_account_bank VARCHAR(50) NOT NULL DEFAULT '',
    withdrawal_account_no VARCHAR(50) NOT NULL DEFAULT '',
    withdrawal_account_name VARCHAR(50) NOT NULL DEFAULT '',
    mileage INT NOT NULL DEFAULT 0,
    login_state BOOLEAN NOT NULL DEFAULT FALSE,
    lat DOUBLE NOT NULL DEFAULT 0,
    lng DOUBLE NOT NULL DEFAULT 0,
    location_dt DATETIME NULL,
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_manager_co (co_id)
);

-- A manager's money book (적립금/정산 내역): every change of CO_MANAGER.mileage and every settlement entry.
-- type = the account-book kind, numbered as the OPTION_xx flags of USP_REPORT_COMANAGER_ACCOUNT_BOOK
-- (ManagerAccountBookTab's order): 0 Income, 10 Expense, 20 Order revenue, 30 Order refund, 40 Top-up,
-- 1 Adjustment, 11 Settlement application, 21 Settlement processed, 31 Goal revenue, 41 Goal flow.
-- USP_COMANAGER_SAVE_MONEY_HISTORY writes type 40 with sub_type '충전' (@TYPE 0) or '증정' (@TYPE 1).
-- amount is signed (+ in, - out); balance = mileage after the entry (sum_total); order_id links order
-- entries (meeting/hospital/cost/commission come from ACCo_Order); co_uid = staff user (0 = system).
CREATE TABLE CO_MANAGER_SAVE_MONEY (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    manager_id INT NOT NULL,
    type INT NOT NULL DEFAULT 40,
    sub_type VARCHAR(50) NOT NULL DEFAULT '',
    amount INT NOT NULL DEFAULT 0,
    balance INT NOT NULL DEFAULT 0,
    remark VARCHAR(500) NOT NULL DEFAULT '',
    order_id INT NOT NULL DEFAULT 0,
    co_uid INT NOT NULL DEFAULT 0,
    co_username VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_money_manager (manager_id, reg_dt)
);


-- ==========================================================================================
-- Staff users (회원): user list, registration, my info, password, memos
-- ==========================================================================================

-- A staff user with the company path, state and role names, as the user list and registration return it.
CREATE VIEW AC_AppCo_User_View AS
SELECT u.co_id, p.co_group_id, p.co_group_name, p.co_center_id, p.co_center_name,
       p.co_jisa_id, p.co_jisa_name, p.co_member_id, p.co_member_name,
       u.user_id, u.login_id, u.state, IFNULL(s.state_name, '') AS state_name, u.user_name,
       u.address, u.address_detail, u.tel, u.email, u.role_id, IFNULL(r.role_name, '') AS role_name,
       DATE_FORMAT(u.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt
FROM AC_AppCo_User u
JOIN ACCo_Company_Path p ON p.co_id = u.co_id
LEFT JOIN AC_AppCo_UserState s ON s.state = u.state
LEFT JOIN AC_AppCo_Role r ON r.role_id = u.role_id;

-- A dated memo of a company; deleting sets is_delete and del_dt.
CREATE TABLE ACCo_Memo (
    id INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    date DATE NOT NULL,
    title VARCHAR(200) NOT NULL,
    contents TEXT NOT NULL,
    user_id INT NOT NULL,
    user_name VARCHAR(50) NOT NULL,
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    is_delete BOOLEAN NOT NULL DEFAULT FALSE,
    del_dt DATETIME NULL
);

DELIMITER //

-- Roles and states as JSON arrays in code order: the program keeps the list position as the code.
CREATE PROCEDURE ACCo_Select_Users_Role()
BEGIN
    SELECT JSON_ARRAYAGG(JSON_OBJECT('auth', r.role_id, 'name', r.role_name) ORDER BY r.role_id) AS auth
    FROM AC_AppCo_Role r;
END //

CREATE PROCEDURE ACCo_Select_Users_State()
BEGIN
    SELECT JSON_ARRAYAGG(JSON_OBJECT('state', s.state, 'name', s.state_name) ORDER BY s.state) AS state
    FROM AC_AppCo_UserState s;
END //

-- Ids of 0 do not narrow; find is looked for in the phone number when find_type is 전화번호, else in the name.
CREATE PROCEDURE AC_COUserList(IN center_id INT, IN jisa_id INT, IN member_id INT, IN user_id INT,
                               IN find_type VARCHAR(20), IN find VARCHAR(100))
BEGIN
    SELECT v.* FROM AC_AppCo_User_View v
    WHERE (IFNULL(center_id, 0) = 0 OR v.co_center_id = center_id)
      AND (IFNULL(jisa_id, 0) = 0 OR v.co_jisa_id = jisa_id)
      AND (IFNULL(member_id, 0) = 0 OR v.co_member_id = member_id)
      AND (IFNULL(user_id, 0) = 0 OR v.user_id = user_id)
      AND IF(find_type = '전화번호', v.tel, v.user_name) LIKE CONCAT('%', IFNULL(find, ''), '%')
    ORDER BY v.user_id;
END //

-- user_id 0 adds a user, else updates it (an empty login_pw keeps the stored one). First result set
-- result/msg, then on success the saved user.
CREATE PROCEDURE AC_AppCoUser_Register(IN co_id INT, IN user_id INT, IN login_id VARCHAR(50), IN login_pw VARCHAR(100),
                                       IN state INT, IN role INT, IN user_name VARCHAR(50), IN address VARCHAR(200),
                                       IN address_detail VARCHAR(200), IN tel VARCHAR(30), IN email VARCHAR(100))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT TRUE;
    DECLARE v_msg VARCHAR(100) DEFAULT '';
    DECLARE v_user_id INT DEFAULT user_id;
    IF NOT EXISTS (SELECT 1 FROM ACCo_Company c WHERE c.co_id = co_id) THEN
        SET v_result = FALSE, v_msg = '소속을 선택하여 주시기 바랍니다.';
    ELSEIF user_id > 0 THEN
        UPDATE AC_AppCo_User u
        SET u.co_id = co_id, u.login_pw = IF(login_pw = '', u.login_pw, login_pw), u.state = state, u.role_id = role,
            u.user_name = user_name, u.address = address, u.address_detail = address_detail, u.tel = tel, u.email = email
        WHERE u.user_id = user_id;
        SET v_msg = '사용자 정보가 수정되었습니다.';
    ELSEIF EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.login_id = login_id) THEN
        SET v_result = FALSE, v_msg = '이미 사용중인 로그인 ID입니다.';
    ELSE
        INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, state, role_id, user_name, address, address_detail, tel, email)
        VALUES (co_id, login_id, login_pw, state, role, user_name, address, address_detail, tel, email);
        SET v_user_id = LAST_INSERT_ID(), v_msg = '사용자가 등록되었습니다.';
    END IF;
    SELECT v_result AS result, v_msg AS msg;
    IF v_result THEN
        SELECT v.* FROM AC_AppCo_User_View v WHERE v.user_id = v_user_id;
    END IF;
END //

CREATE PROCEDURE AC_AppCo_User_ChangePassword(IN user_id INT, IN login_id VARCHAR(50), IN pw_now VARCHAR(100),
                                              IN pw_change VARCHAR(100), IN pw_confirm VARCHAR(100))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT FALSE;
    DECLARE v_msg VARCHAR(100);
    IF NOT EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.user_id = user_id AND u.login_id = login_id AND u.login_pw = pw_now) THEN
        SET v_msg = '현재 비밀번호가 일치하지않습니다.';
    ELSEIF pw_change <> pw_confirm THEN
        SET v_msg = '변경하실 비밀번호와 비밀번호 확인이 일치하지않습니다.';
    ELSE
        UPDATE AC_AppCo_User u SET u.login_pw = pw_change WHERE u.user_id = user_id;
        SET v_result = TRUE, v_msg = '비밀번호가 변경되었습니다.';
    END IF;
    SELECT v_result AS result, v_msg AS msg;
END //

-- result true: the login id is free.
CREATE PROCEDURE AC_AppCoLoginDup_Check(IN login_id VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN;
    SET v_result = NOT EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.login_id = login_id);
    SELECT v_result AS result, IF(v_result, '사용 가능한 로그인 ID입니다.', '이미 사용중인 로그인 ID입니다.') AS msg;
END //

-- user_id 0 adds an account with no company or role yet (co_id 0, role 0), else updates it.
CREATE PROCEDURE AC_AppCo_InsertUpdate(IN user_id INT, IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN state INT,
                                       IN user_name VARCHAR(50), IN user_address VARCHAR(200), IN user_address_detail VARCHAR(200),
                                       IN user_tel VARCHAR(30), IN user_email VARCHAR(100))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT TRUE;
    DECLARE v_msg VARCHAR(100);
    IF user_id > 0 THEN
        UPDATE AC_AppCo_User u
        SET u.login_pw = IF(login_pw = '', u.login_pw, login_pw), u.state = state, u.user_name = user_name,
            u.address = user_address, u.address_detail = user_address_detail, u.tel = user_tel, u.email = user_email
        WHERE u.user_id = user_id;
        SET v_msg = '계정 정보가 수정되었습니다.';
    ELSEIF EXISTS (SELECT 1 FROM AC_AppCo_User u WHERE u.login_id = login_id) THEN
        SET v_result = FALSE, v_msg = '이미 사용중인 로그인 ID입니다.';
    ELSE
        INSERT INTO AC_AppCo_User (co_id, login_id, login_pw, state, user_name, address, address_detail, tel, email)
        VALUES (0, login_id, login_pw, state, user_name, user_address, user_address_detail, user_tel, user_email);
        SET v_msg = '계정이 등록되었습니다.';
    END IF;
    SELECT v_result AS result, v_msg AS msg;
END //

CREATE PROCEDURE AC_CoUser_Delete(IN user_id INT)
BEGIN
    DECLARE v_result BOOLEAN;
    DELETE u FROM AC_AppCo_User u WHERE u.user_id = user_id;
    SET v_result = ROW_COUNT() > 0;
    SELECT v_result AS result, IF(v_result, '삭제되었습니다.', '사용자 정보가 없습니다.') AS msg;
END //

-- id 0 adds a memo, else changes its title and contents; returns the memo's id (no row: not saved).
CREATE PROCEDURE ACCo_Memo_Reg(IN id INT, IN co_id INT, IN date VARCHAR(10), IN title VARCHAR(200), IN contents TEXT,
                               IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE v_id INT DEFAULT id;
    IF id > 0 THEN
        UPDATE ACCo_Memo m SET m.title = title, m.contents = contents WHERE m.id = id AND m.is_delete = FALSE;
    ELSE
        INSERT INTO ACCo_Memo (co_id, date, title, contents, user_id, user_name)
        VALUES (co_id, date, title, contents, user_id, user_name);
        SET v_id = LAST_INSERT_ID();
    END IF;
    SELECT m.id FROM ACCo_Memo m WHERE m.id = v_id AND m.is_delete = FALSE;
END //

CREATE PROCEDURE ACCo_Memo_Delete(IN id INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN;
    UPDATE ACCo_Memo m SET m.is_delete = TRUE, m.del_dt = NOW() WHERE m.id = id AND m.is_delete = FALSE;
    SET v_result = ROW_COUNT() > 0;
    SELECT v_result AS result, IF(v_result, '메모가 삭제되었습니다.', '메모가 없습니다.') AS msg;
END //

-- The memos of that date of the user's company, deleted ones flagged.
CREATE PROCEDURE ACCo_Memo_Select(IN date VARCHAR(10), IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    SELECT m.id, m.co_id, DATE_FORMAT(m.date, '%Y-%m-%d') AS date, m.title, m.contents, m.user_name,
           DATE_FORMAT(m.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, m.is_delete,
           DATE_FORMAT(m.del_dt, '%Y-%m-%d %H:%i:%s') AS del_dt
    FROM ACCo_Memo m
    JOIN AC_AppCo_User u ON u.co_id = m.co_id AND u.user_id = user_id
    WHERE m.date = date
    ORDER BY m.id;
END //

DELIMITER ;


-- ==========================================================================================
-- Companies: company list and registration, inbound numbers, lookup lists
-- ==========================================================================================

-- active codes of a company (the CompanyPage status toggles, in their order)
CREATE TABLE ACCo_Company_Active (
    active INT PRIMARY KEY,
    active_name VARCHAR(50) NOT NULL
);

-- manager (web) members: web_manager_join writes them, CompanyRepo.GetRole reads them
CREATE TABLE ACCo_Member (
    user_id INT AUTO_INCREMENT PRIMARY KEY,
    login_id VARCHAR(50) NOT NULL UNIQUE,
    login_pw VARCHAR(100) NOT NULL,
    state INT NOT NULL DEFAULT 0,
    role INT NOT NULL DEFAULT 1,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    address VARCHAR(200) NOT NULL DEFAULT '',
    address_detail VARCHAR(200) NOT NULL DEFAULT '',
    tel VARCHAR(30) NOT NULL DEFAULT '',
    email VARCHAR(100) NOT NULL DEFAULT '',
    active INT NOT NULL DEFAULT 1,
    del CHAR(1) NOT NULL DEFAULT 'F',
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

-- the inbound (DNIS) numbers of the companies: the happy-call inbound items and SQLRepo.DNISNumber
CREATE TABLE ACCo_DNIS_Number (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    co_id INT NOT NULL,
    tel_number VARCHAR(30) NOT NULL UNIQUE,
    reg_dt DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE ACCo_Sigungu (
    sido VARCHAR(50) NOT NULL,
    sigungu VARCHAR(50) NOT NULL,
    PRIMARY KEY (sido, sigungu)
);

CREATE TABLE ACCo_Bank (
    code VARCHAR(10) PRIMARY KEY,
    name VARCHAR(50) NOT NULL
);

-- one row per company that is not deleted, in the columns CompanyRepo reads
CREATE VIEW ACCo_Company_List AS
SELECT c.co_id, p.co_group_id AS co_group_cd, p.co_group_name, p.co_center_id AS co_center_cd, p.co_center_name,
       p.co_jisa_id AS co_jisa_cd, p.co_jisa_name, p.co_member_id AS co_member_cd, p.co_member_name,
       c.call_group, c.active, IFNULL(a.active_name, '') AS active_name, c.co_name, c.business_number, c.ceo,
       c.tel, c.fax, c.address, c.address_detail, c.email, c.photo_url, c.call_money, c.base_charge, c.base_time,
       c.over_charge, c.over_time, c.add_charge, c.add_time, c.manager_commission_rate, c.commission,
       c.with_holding_tex, c.bill_encodekey, c.bill_mid, c.bill_cancelpwd,
       DATE_FORMAT(c.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, DATE_FORMAT(c.update_dt, '%Y-%m-%d %H:%i:%s') AS update_dt,
       c.user_id, c.user_name
FROM ACCo_Company c
JOIN ACCo_Company_Path p ON p.co_id = c.co_id
LEFT JOIN ACCo_Company_Active a ON a.active = c.active
WHERE c.del = 'F';

DELIMITER //

-- 0 (or NULL) puts no limit on a level; find looks in the name and the phone number.
CREATE PROCEDURE web_manager_co_list(IN center_id INT, IN jisa_id INT, IN member_id INT, IN user_id INT,
                                     IN find_type VARCHAR(20), IN find VARCHAR(100))
BEGIN
    SELECT l.* FROM ACCo_Company_List l
    WHERE (IFNULL(center_id, 0) = 0 OR l.co_center_cd = center_id)
      AND (IFNULL(jisa_id, 0) = 0 OR l.co_jisa_cd = jisa_id)
      AND (IFNULL(member_id, 0) = 0 OR l.co_member_cd = member_id)
      AND (IFNULL(user_id, 0) = 0 OR l.user_id = user_id)
      AND (IFNULL(find, '') = '' OR l.co_name LIKE CONCAT('%', find, '%') OR l.tel LIKE CONCAT('%', find, '%'))
    ORDER BY l.co_id;
END //

-- co_id 0: a new company under the deepest of the four given ids; co_id > 0: its details change.
-- First result: result, msg; on success a second one: the saved company.
CREATE PROCEDURE web_manager_co_insert(IN co_id INT, IN co_group_cd INT, IN co_center_cd INT, IN co_jisa_cd INT,
    IN co_member_cd INT, IN call_group INT, IN active INT, IN co_name VARCHAR(100), IN business_number VARCHAR(20),
    IN ceo VARCHAR(50), IN tel VARCHAR(30), IN fax VARCHAR(30), IN email VARCHAR(100), IN address VARCHAR(200),
    IN address_detail VARCHAR(200), IN base_charge INT, IN base_time INT, IN over_charge INT, IN over_time INT,
    IN add_charge INT, IN add_time INT, IN commission INT, IN manager_commission_rate FLOAT,
    IN with_holding_tex FLOAT, IN photo_url VARCHAR(300), IN bill_encodekey VARCHAR(200), IN bill_mid VARCHAR(50),
    IN bill_cancelpwd VARCHAR(50), IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT TRUE;
    DECLARE message VARCHAR(100) DEFAULT '저장되었습니다.';
    DECLARE saved_id INT DEFAULT co_id;
    DECLARE parent_id INT DEFAULT 0;
    DECLARE parent_level INT DEFAULT -1;
    IF IFNULL(co_id, 0) > 0 THEN
        IF NOT EXISTS (SELECT 1 FROM ACCo_Company c WHERE c.co_id = co_id AND c.del = 'F') THEN
            SET ok = FALSE, message = '없는 회사입니다.';
        ELSE
            UPDATE ACCo_Company c SET c.call_group = call_group, c.active = active, c.co_name = co_name,
                c.business_number = business_number, c.ceo = ceo, c.tel = tel, c.fax = fax, c.email = email,
                c.address = address, c.address_detail = address_detail, c.base_charge = base_charge,
                c.base_time = base_time, c.over_charge = over_charge, c.over_time = over_time,
                c.add_charge = add_charge, c.add_time = add_time, c.commission = commission,
                c.manager_commission_rate = manager_commission_rate, c.with_holding_tex = with_holding_tex,
                c.photo_url = photo_url, c.bill_encodekey = bill_encodekey, c.bill_mid = bill_mid,
                c.bill_cancelpwd = bill_cancelpwd, c.user_id = user_id, c.user_name = user_name, c.update_dt = NOW()
            WHERE c.co_id = co_id;
        END IF;
    ELSE
        SET parent_id = CASE WHEN co_member_cd > 0 THEN co_member_cd WHEN co_jisa_cd > 0 THEN co_jisa_cd
                             WHEN co_center_cd > 0 THEN co_center_cd ELSE IFNULL(co_group_cd, 0) END;
        SELECT c.level INTO parent_level FROM ACCo_Company c WHERE c.co_id = parent_id AND c.del = 'F';
        IF parent_level >= 3 THEN
            SET ok = FALSE, message = '회원사 아래에는 등록할 수 없습니다.';
        ELSE
            INSERT INTO ACCo_Company (p_id, level, co_name, call_group, active, business_number, ceo, tel, fax, email,
                address, address_detail, base_charge, base_time, over_charge, over_time, add_charge, add_time,
                commission, manager_commission_rate, with_holding_tex, photo_url, bill_encodekey, bill_mid,
                bill_cancelpwd, user_id, user_name)
            VALUES (IF(parent_level < 0, 0, parent_id), parent_level + 1, co_name, call_group, active, business_number,
                ceo, tel, fax, email, address, address_detail, base_charge, base_time, over_charge, over_time,
                add_charge, add_time, commission, manager_commission_rate, with_holding_tex, photo_url,
                bill_encodekey, bill_mid, bill_cancelpwd, user_id, user_name);
            SET saved_id = LAST_INSERT_ID(), message = '등록되었습니다.';
        END IF;
    END IF;
    SELECT ok AS result, message AS msg;
    IF ok THEN
        SELECT l.* FROM ACCo_Company_List l WHERE l.co_id = saved_id;
    END IF;
END //

-- user_id 0: a new member; a login id in use is refused.
CREATE PROCEDURE web_manager_join(IN user_id INT, IN login_id VARCHAR(50), IN login_pw VARCHAR(100), IN state INT,
    IN user_name VARCHAR(50), IN user_address VARCHAR(200), IN user_address_detail VARCHAR(200),
    IN user_tel VARCHAR(30), IN user_email VARCHAR(100))
BEGIN
    DECLARE ok BOOLEAN DEFAULT TRUE;
    DECLARE message VARCHAR(100) DEFAULT '등록되었습니다.';
    IF EXISTS (SELECT 1 FROM ACCo_Member m WHERE m.login_id = login_id AND m.user_id <> IFNULL(user_id, 0)) THEN
        SET ok = FALSE, message = '이미 사용중인 아이디입니다.';
    ELSEIF IFNULL(user_id, 0) > 0 THEN
        UPDATE ACCo_Member m SET m.login_id = login_id, m.login_pw = login_pw, m.state = state, m.user_name = user_name,
            m.address = user_address, m.address_detail = user_address_detail, m.tel = user_tel, m.email = user_email
        WHERE m.user_id = user_id;
        SET message = '수정되었습니다.';
    ELSE
        INSERT INTO ACCo_Member (login_id, login_pw, state, user_name, address, address_detail, tel, email)
        VALUES (login_id, login_pw, state, user_name, user_address, user_address_detail, user_tel, user_email);
    END IF;
    SELECT ok AS result, message AS msg;
END //

CREATE PROCEDURE web_manager_co_inbound_tel_item_list(IN co_id INT)
BEGIN
    SELECT d.nid, DATE_FORMAT(d.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, d.tel_number AS tel
    FROM ACCo_DNIS_Number d WHERE d.co_id = co_id ORDER BY d.nid;
END //

-- nid 0 adds the number, nid > 0 changes it; a number already in use is refused.
CREATE PROCEDURE web_manager_co_inbound_tel_item_insert(IN nid INT, IN co_id INT, IN tel VARCHAR(30))
BEGIN
    DECLARE ok BOOLEAN DEFAULT TRUE;
    DECLARE saved_nid INT DEFAULT nid;
    IF EXISTS (SELECT 1 FROM ACCo_DNIS_Number d WHERE d.tel_number = tel AND d.nid <> IFNULL(nid, 0)) THEN
        SET ok = FALSE;
        SELECT ok AS sql_result, '이미 등록된 번호입니다.' AS sql_msg;
    ELSE
        IF IFNULL(nid, 0) > 0 THEN
            UPDATE ACCo_DNIS_Number d SET d.tel_number = tel WHERE d.nid = nid AND d.co_id = co_id;
        ELSE
            INSERT INTO ACCo_DNIS_Number (co_id, tel_number) VALUES (co_id, tel);
            SET saved_nid = LAST_INSERT_ID();
        END IF;
        SELECT ok AS sql_result, '저장되었습니다.' AS sql_msg, d.nid,
               DATE_FORMAT(d.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt, d.tel_number AS tel
        FROM ACCo_DNIS_Number d WHERE d.nid = saved_nid;
    END IF;
END //

CREATE PROCEDURE web_manager_co_inbound_tel_item_delete(IN nid INT, IN co_id INT)
BEGIN
    DECLARE ok BOOLEAN DEFAULT FALSE;
    DELETE FROM ACCo_DNIS_Number WHERE ACCo_DNIS_Number.nid = nid AND ACCo_DNIS_Number.co_id = co_id;
    SET ok = ROW_COUNT() > 0;
    SELECT ok AS sql_result, IF(ok, '삭제되었습니다.', '없는 번호입니다.') AS sql_msg;
END //

-- The company tree as one JSON array: group > centerList > jisaList > memberList. The groups are the real ones;
-- every child list starts with an entry of co_id 0 ('전체': no limit at that level).
CREATE PROCEDURE ACCo_Company_Select_home()
BEGIN
    SELECT IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', g.co_id, 'co_name', g.co_name, 'level', g.level,
            'centerList', JSON_MERGE_PRESERVE(
                JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 1, 'jisaList', JSON_ARRAY())),
                IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', ce.co_id, 'co_name', ce.co_name, 'level', ce.level,
                    'jisaList', JSON_MERGE_PRESERVE(
                        JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 2, 'memberList', JSON_ARRAY())),
                        IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', j.co_id, 'co_name', j.co_name, 'level', j.level,
                            'memberList', JSON_MERGE_PRESERVE(
                                JSON_ARRAY(JSON_OBJECT('co_id', 0, 'co_name', '전체', 'level', 3)),
                                IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', m.co_id, 'co_name', m.co_name,
                                    'level', m.level) ORDER BY m.co_id)
                                    FROM ACCo_Company m WHERE m.p_id = j.co_id AND m.level = 3 AND m.del = 'F'), JSON_ARRAY()))
                        ) ORDER BY j.co_id)
                        FROM ACCo_Company j WHERE j.p_id = ce.co_id AND j.level = 2 AND j.del = 'F'), JSON_ARRAY()))
                ) ORDER BY ce.co_id)
                FROM ACCo_Company ce WHERE ce.p_id = g.co_id AND ce.level = 1 AND ce.del = 'F'), JSON_ARRAY()))
        ) ORDER BY g.co_id)
        FROM ACCo_Company g WHERE g.level = 0 AND g.del = 'F'), JSON_ARRAY()) AS setting;
END //

-- Centers (level 1); all = 1 takes deleted and inactive ones too.
CREATE PROCEDURE ACCo_Center_Selct_Active(IN `all` INT)
BEGIN
    SELECT c.co_id, c.level, c.p_id, c.co_name FROM ACCo_Company c
    WHERE c.level = 1 AND (IFNULL(`all`, 0) = 1 OR (c.del = 'F' AND c.active = 1))
    ORDER BY c.co_id;
END //

-- The active branches (지사) as one JSON array.
CREATE PROCEDURE ACCo_Company_Select_Branch()
BEGIN
    SELECT IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', c.co_id, 'co_name', c.co_name, 'level', c.level,
               'p_id', c.p_id) ORDER BY c.co_id)
           FROM ACCo_Company c WHERE c.level = 2 AND c.active = 1 AND c.del = 'F'), JSON_ARRAY()) AS setting;
END //

-- The call groups (the centers a company's call_group names) as one JSON array.
CREATE PROCEDURE ACCo_Select_CallGroup()
BEGIN
    SELECT IFNULL((SELECT JSON_ARRAYAGG(JSON_OBJECT('co_id', c.co_id, 'co_name', c.co_name) ORDER BY c.co_id)
           FROM ACCo_Company c WHERE c.level = 1 AND c.del = 'F'), JSON_ARRAY()) AS p_id;
END //

CREATE PROCEDURE ACCo_Branch_Select()
BEGIN
    SELECT c.co_name AS name, c.address FROM ACCo_Company c WHERE c.level = 2 AND c.del = 'F' ORDER BY c.co_id;
END //

CREATE PROCEDURE ACCo_Sido_Sigungu_Select()
BEGIN
    SELECT DISTINCT s.sido FROM ACCo_Sigungu s ORDER BY s.sido;
    SELECT s.sido, s.sigungu FROM ACCo_Sigungu s ORDER BY s.sido, s.sigungu;
END //

CREATE PROCEDURE ACCo_Bank_Select()
BEGIN
    SELECT b.code, b.name FROM ACCo_Bank b ORDER BY b.code;
END //

DELIMITER ;

INSERT INTO ACCo_Company_Active (active, active_name) VALUES
    (0, 'Near'), (1, 'Polymerization'), (2, 'Interim'), (3, 'Out'), (10, 'UA'), (20, 'UB'), (30, 'UC');

UPDATE ACCo_Company c SET c.tel = '0212345678', c.address = '서울특별시 강남구 테헤란로 1' WHERE c.co_id = 3;
-- The charge settings ChargeDialog looks up for the signed-in user's company: 30000 for 120 minutes, then 10000 per
-- started 30 minutes; manager commission 10 %, withholding tax 3.3 %.
UPDATE ACCo_Company c SET c.base_charge = 30000, c.base_time = 120, c.over_charge = 10000, c.over_time = 30,
    c.manager_commission_rate = 0.1, c.with_holding_tex = 0.033 WHERE c.co_id IN (1, 2, 3, 4);

INSERT INTO ACCo_Sigungu (sido, sigungu) VALUES
    ('서울특별시', '강남구'), ('서울특별시', '서초구'), ('서울특별시', '종로구'),
    ('경기도', '성남시'), ('경기도', '수원시');

INSERT INTO ACCo_Bank (code, name) VALUES
    ('003', 'IBK기업은행'), ('004', 'KB국민은행'), ('011', 'NH농협은행'), ('020', '우리은행'), ('081', '하나은행'),
    ('088', '신한은행');


-- ==========================================================================================
-- Guests, patients, billing keys, payment log
-- ==========================================================================================

DELIMITER //

-- A guest's billing keys (SQLRepo.BillKeyList; BillKey.setBillKey reads them by name).
CREATE PROCEDURE ACCo_BillKey_Select(IN co_id INT, IN guest_id INT)
BEGIN
    SELECT b.NID, b.MID, b.encodeKey, b.BID, b.cancelpwd, b.CardCI, b.cardname, b.cardno, b.mastercard,
           b.buyername, b.buyertel, b.buyeremail
    FROM BillKey b WHERE b.co_id = co_id AND b.guest_id = guest_id ORDER BY b.NID;
END //

-- The same for the guest with this phone number (GuestRepo.selectGuest's Table1).
CREATE PROCEDURE ACCo_Guest_BillKey_Select(IN co_id INT, IN tel VARCHAR(50))
BEGIN
    SELECT b.NID, b.MID, b.encodeKey, b.BID, b.cancelpwd, b.CardCI, b.cardname, b.cardno, b.mastercard,
           b.buyername, b.buyertel, b.buyeremail
    FROM BillKey b JOIN Guest g ON g.guest_id = b.guest_id AND g.co_id = b.co_id
    WHERE g.co_id = co_id AND g.tel = tel ORDER BY b.NID;
END //

-- A company's card merchant settings (GuestRepo.selectGuest's Table2, searchGuest's Table1 → CommonValues.CBillInfo).
CREATE PROCEDURE ACCo_Co_BillInfo_Select(IN co_id INT)
BEGIN
    SELECT c.co_id AS corporationId, c.bill_mid AS mid, c.bill_encodekey AS encodeKey, c.bill_cancelpwd AS cancelpwd
    FROM ACCo_Company c WHERE c.co_id = co_id;
END //

-- nid comes as text ('12'); NULL deletes nothing.
CREATE PROCEDURE ACCo_BillKey_Delete(IN co_id INT, IN guest_id INT, IN nid VARCHAR(20))
BEGIN
    DELETE FROM BillKey WHERE BillKey.co_id = co_id AND BillKey.guest_id = guest_id AND BillKey.NID = nid;
END //

-- An order's payment log (order_id > 0), or else all of a guest's (SQLRepo.BillLogList).
CREATE PROCEDURE ACCo_Order_Payment_Log_Select(IN co_id INT, IN guest_id INT, IN order_id INT, IN login_id VARCHAR(50))
BEGIN
    SELECT l.order_id, l.log_type, l.payment_method, l.cash, l.transfer, l.point, l.card, l.card_app_no,
           l.card_result_cd, l.card_result_msg, l.result, l.user_id, l.user_name,
           DATE_FORMAT(l.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt
    FROM ACCo_Order_Payment_Log l
    WHERE (IFNULL(order_id, 0) > 0 AND l.order_id = order_id)
       OR (IFNULL(order_id, 0) = 0 AND l.co_id = co_id AND l.guest_id = guest_id)
    ORDER BY l.nid;
END //

-- A guest's orders, newest first (GuestPage's order history).
CREATE PROCEDURE ACCo_order_select_byGuestId(IN guest_id INT)
BEGIN
    SELECT v.* FROM ACCo_Order_View v WHERE v.guest_id = guest_id ORDER BY v.order_id DESC;
END //

-- An order's steps (GuestPage's step log).
CREATE PROCEDURE ACCo_Order_Step_Select(IN order_id INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    SELECT s.nid, s.order_id, s.step, s.manager_id, s.manager_name,
           DATE_FORMAT(s.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt
    FROM ACCo_Order_Step s WHERE s.order_id = order_id ORDER BY s.nid;
END //

DELIMITER ;


-- ==========================================================================================
-- Orders: board, registration, state steps, cancel, assignment, job log
-- ==========================================================================================

-- What was done to an order, by whom (SQLRepo.JobLogSelect); written by the order procedures below.
CREATE TABLE ACCo_Job_Log (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    order_id INT NOT NULL,
    job VARCHAR(50) NOT NULL DEFAULT '',
    memo VARCHAR(500) NOT NULL DEFAULT '',
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    KEY ix_joblog_order (order_id)
);

DELIMITER //

-- One step row (ACCo_Order_Step, with the order's manager) and one job log row for a change of an order.
CREATE PROCEDURE ACCo_Order_Log(IN order_id INT, IN step VARCHAR(100), IN job VARCHAR(50), IN memo VARCHAR(500),
    IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    INSERT INTO ACCo_Order_Step (order_id, state, step, manager_id, manager_name, user_id, user_name)
    SELECT o.order_id, o.state, step, o.manager_id, o.manager_name, IFNULL(user_id, 0), IFNULL(user_name, '')
    FROM ACCo_Order o WHERE o.order_id = order_id;
    INSERT INTO ACCo_Job_Log (order_id, job, memo, user_id, user_name)
    VALUES (order_id, job, IFNULL(memo, ''), IFNULL(user_id, 0), IFNULL(user_name, ''));
END //

-- The board: orders changed at or after update_dt, of the companies under the caller's center (all of them
-- for a group-level company).
CREATE PROCEDURE ACCo_Order_Select(IN co_id INT, IN update_dt VARCHAR(30))
BEGIN
    DECLARE center_id INT DEFAULT 0;
    SELECT IFNULL(MAX(p.co_center_id), 0) INTO center_id FROM ACCo_Company_Path p WHERE p.co_id = co_id;
    SELECT v.* FROM ACCo_Order_View v
    JOIN ACCo_Company_Path op ON op.co_id = v.co_id
    WHERE v.update_dt >= IFNULL(NULLIF(update_dt, ''), '1900-01-01')
      AND (center_id = 0 OR op.co_center_id = center_id)
    ORDER BY v.update_dt, v.order_id;
END //

-- One order (OrderInfo passes order_id only; SelectOrderInfo also the user).
CREATE PROCEDURE ACCo_Order_Select_one(IN order_id INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    SELECT v.* FROM ACCo_Order_View v WHERE v.order_id = order_id;
END //

-- The earlier orders of a guest's phone number (co_id 0: of every company), newest first.
CREATE PROCEDURE ACCo_Order_Previous_Select1(IN co_id INT, IN guest_tel VARCHAR(50))
BEGIN
    SELECT v.* FROM ACCo_Order_View v
    WHERE v.guest_tel = REPLACE(guest_tel, '-', '') AND (IFNULL(co_id, 0) = 0 OR v.co_id = co_id)
    ORDER BY v.accompany_dt DESC, v.order_id DESC;
END //

-- New order (order_id 0) or edit of one. An edit never moves the state back and keeps the assigned manager
-- when none is given (OrderInputDialog sends manager 0). Gives the order_id.
CREATE PROCEDURE ACCo_order_Register(IN co_id INT, IN order_id INT, IN order_type INT, IN state INT,
    IN guest_id INT, IN guest_name VARCHAR(50), IN guest_tel VARCHAR(200), IN patient_id INT,
    IN patient_name VARCHAR(50), IN patient_gender VARCHAR(10), IN patient_weight INT, IN patient_birthyear INT,
    IN patient_relationship VARCHAR(50), IN patient_tel VARCHAR(200), IN patient_fall_3month BOOLEAN,
    IN patient_past_history BOOLEAN, IN patient_assistive_device VARCHAR(200), IN accompany_dt VARCHAR(10),
    IN accompany_time_start VARCHAR(10), IN accompany_time_end VARCHAR(10),
    IN hospital_address VARCHAR(200), IN hospital_detail VARCHAR(200), IN hospital_lat DOUBLE, IN hospital_lng DOUBLE,
    IN meeting_address VARCHAR(200), IN meeting_detail VARCHAR(200), IN meeting_lat DOUBLE, IN meeting_lng DOUBLE,
    IN return_address VARCHAR(200), IN return_detail VARCHAR(200), IN return_lat DOUBLE, IN return_lng DOUBLE,
    IN treatment_room BOOLEAN, IN significant VARCHAR(1000), IN manager_gender VARCHAR(10), IN manager_id INT,
    IN manager_name VARCHAR(50), IN one_way BOOLEAN,
    IN cost INT, IN commission INT, IN withholding_tex INT, IN other_expense_type VARCHAR(50), IN other_expense INT,
    IN final_deposit INT, IN pay_cash INT, IN pay_transfer INT, IN pay_point INT, IN pay_card INT,
    IN add_cost INT, IN add_commission INT, IN add_withholding_tex INT, IN add_other_expense_type VARCHAR(50),
    IN add_other_expense INT, IN add_final_deposit INT, IN add_pay_cash INT, IN add_pay_transfer INT,
    IN add_pay_point INT, IN add_pay_card INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE id INT DEFAULT IFNULL(order_id, 0);
    IF id = 0 THEN
        INSERT INTO ACCo_Order (co_id, order_type, state, guest_id, guest_name, guest_tel, patient_id, patient_name,
            patient_gender, patient_weight, patient_birthyear, patient_relationship, patient_tel, patient_fall_3month,
            patient_past_history, patient_assistive_device, accompany_dt, accompany_time_start, accompany_time_end,
            hospital_address, hospital_detail, hospital_lat, hospital_lng, meeting_address, meeting_detail,
            meeting_lat, meeting_lng, return_address, return_detail, return_lat, return_lng, treatment_room,
            significant, manager_gender, manager_id, manager_name, one_way, user_id, user_name)
        VALUES (co_id, order_type, state, guest_id, IFNULL(guest_name, ''), IFNULL(guest_tel, ''), IFNULL(patient_id, 0),
            IFNULL(patient_name, ''), IFNULL(patient_gender, ''), IFNULL(patient_weight, 0), IFNULL(patient_birthyear, 0),
            IFNULL(patient_relationship, ''), IFNULL(patient_tel, ''), IFNULL(patient_fall_3month, FALSE),
            IFNULL(patient_past_history, FALSE), IFNULL(patient_assistive_device, ''), IFNULL(accompany_dt, ''),
            IFNULL(accompany_time_start, ''), IFNULL(accompany_time_end, ''), IFNULL(hospital_address, ''),
            IFNULL(hospital_detail, ''), IFNULL(hospital_lat, 0), IFNULL(hospital_lng, 0), IFNULL(meeting_address, ''),
            IFNULL(meeting_detail, ''), IFNULL(meeting_lat, 0), IFNULL(meeting_lng, 0), IFNULL(return_address, ''),
            IFNULL(return_detail, ''), IFNULL(return_lat, 0), IFNULL(return_lng, 0), IFNULL(treatment_room, FALSE),
            IFNULL(significant, ''), IFNULL(manager_gender, ''), IFNULL(manager_id, 0), IFNULL(manager_name, ''),
            IFNULL(one_way, FALSE), IFNULL(user_id, 0), IFNULL(user_name, ''));
        SET id = LAST_INSERT_ID();
    ELSE
        UPDATE ACCo_Order o SET o.co_id = co_id, o.order_type = order_type, o.state = GREATEST(o.state, state),
            o.guest_id = guest_id, o.guest_name = IFNULL(guest_name, ''), o.guest_tel = IFNULL(guest_tel, ''),
            o.patient_id = IFNULL(patient_id, 0), o.patient_name = IFNULL(patient_name, ''),
            o.patient_gender = IFNULL(patient_gender, ''), o.patient_weight = IFNULL(patient_weight, 0),
            o.patient_birthyear = IFNULL(patient_birthyear, 0), o.patient_relationship = IFNULL(patient_relationship, ''),
            o.patient_tel = IFNULL(patient_tel, ''), o.patient_fall_3month = IFNULL(patient_fall_3month, FALSE),
            o.patient_past_history = IFNULL(patient_past_history, FALSE),
            o.patient_assistive_device = IFNULL(patient_assistive_device, ''), o.accompany_dt = IFNULL(accompany_dt, ''),
            o.accompany_time_start = IFNULL(accompany_time_start, ''), o.accompany_time_end = IFNULL(accompany_time_end, ''),
            o.hospital_address = IFNULL(hospital_address, ''), o.hospital_detail = IFNULL(hospital_detail, ''),
            o.hospital_lat = IFNULL(hospital_lat, 0), o.hospital_lng = IFNULL(hospital_lng, 0),
            o.meeting_address = IFNULL(meeting_address, ''), o.meeting_detail = IFNULL(meeting_detail, ''),
            o.meeting_lat = IFNULL(meeting_lat, 0), o.meeting_lng = IFNULL(meeting_lng, 0),
            o.return_address = IFNULL(return_address, ''), o.return_detail = IFNULL(return_detail, ''),
            o.return_lat = IFNULL(return_lat, 0), o.return_lng = IFNULL(return_lng, 0),
            o.treatment_room = IFNULL(treatment_room, FALSE), o.significant = IFNULL(significant, ''),
            o.manager_gender = IFNULL(manager_gender, ''),
            o.manager_name = IF(IFNULL(manager_id, 0) > 0, IFNULL(manager_name, ''), o.manager_name),
            o.manager_id = IF(IFNULL(manager_id, 0) > 0, manager_id, o.manager_id), o.one_way = IFNULL(one_way, FALSE)
        WHERE o.order_id = id;
    END IF;
    UPDATE ACCo_Order o SET o.cost = IFNULL(cost, 0), o.commission = IFNULL(commission, 0),
        o.withholding_tex = IFNULL(withholding_tex, 0), o.other_expense_type = IFNULL(other_expense_type, ''),
        o.other_expense = IFNULL(other_expense, 0), o.final_deposit = IFNULL(final_deposit, 0),
        o.pay_cash = IFNULL(pay_cash, 0), o.pay_transfer = IFNULL(pay_transfer, 0), o.pay_point = IFNULL(pay_point, 0),
        o.pay_card = IFNULL(pay_card, 0), o.add_cost = IFNULL(add_cost, 0), o.add_commission = IFNULL(add_commission, 0),
        o.add_withholding_tex = IFNULL(add_withholding_tex, 0),
        o.add_other_expense_type = IFNULL(add_other_expense_type, ''), o.add_other_expense = IFNULL(add_other_expense, 0),
        o.add_final_deposit = IFNULL(add_final_deposit, 0), o.add_pay_cash = IFNULL(add_pay_cash, 0),
        o.add_pay_transfer = IFNULL(add_pay_transfer, 0), o.add_pay_point = IFNULL(add_pay_point, 0),
        o.add_pay_card = IFNULL(add_pay_card, 0)
    WHERE o.order_id = id;
    CALL ACCo_Order_Log(id, IF(IFNULL(order_id, 0) = 0, '등록', '수정'), IF(IFNULL(order_id, 0) = 0, '등록', '수정'),
        '', user_id, user_name);
    SELECT id AS order_id;
END //

-- Set an order's state (시작, 종료, 취소 from the board's menu).
CREATE PROCEDURE ACCo_Order_State_Update(IN order_id INT, IN state INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT EXISTS (SELECT 1 FROM ACCo_Order o WHERE o.order_id = order_id);
    DECLARE new_state_name VARCHAR(50);
    IF ok THEN
        UPDATE ACCo_Order o SET o.state = state WHERE o.order_id = order_id;
        SET new_state_name = (SELECT v.state_name FROM ACCo_Order_View v WHERE v.order_id = order_id);
        CALL ACCo_Order_Log(order_id, new_state_name, '상태변경', new_state_name, user_id, user_name);
    END IF;
    SELECT ok AS result, IF(ok, '변경되었습니다.', '주문이 없습니다.') AS msg;
END //

-- Record a dispatch step (an "OS" code name) of an order and set its state.
CREATE PROCEDURE ACCo_Order_State_Step_Update(IN order_id INT, IN state INT, IN step VARCHAR(100), IN user_id INT,
    IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT EXISTS (SELECT 1 FROM ACCo_Order o WHERE o.order_id = order_id);
    IF ok THEN
        UPDATE ACCo_Order o SET o.state = state, o.order_step = IFNULL(step, '') WHERE o.order_id = order_id;
        CALL ACCo_Order_Log(order_id, step, '배차단계', step, user_id, user_name);
    END IF;
    SELECT ok AS result, IF(ok, '변경되었습니다.', '주문이 없습니다.') AS msg;
END //

-- Cancel an order with a reason (a "CL" code name).
CREATE PROCEDURE ACCo_Order_Cancel(IN order_id INT, IN state INT, IN reason VARCHAR(100), IN user_id INT,
    IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT EXISTS (SELECT 1 FROM ACCo_Order o WHERE o.order_id = order_id);
    IF ok THEN
        UPDATE ACCo_Order o SET o.state = state, o.cancel_type = IFNULL(reason, '') WHERE o.order_id = order_id;
        CALL ACCo_Order_Log(order_id, reason, '취소', reason, user_id, user_name);
    END IF;
    SELECT ok AS result, IF(ok, '취소되었습니다.', '주문이 없습니다.') AS msg;
END //

-- Assign a manager to an order (state 배정).
CREATE PROCEDURE ACCo_Order_Manager_Assignment(IN order_id INT, IN manager_id INT, IN name VARCHAR(50), IN user_id INT,
    IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT EXISTS (SELECT 1 FROM ACCo_Order o WHERE o.order_id = order_id);
    IF ok THEN
        UPDATE ACCo_Order o SET o.manager_id = manager_id, o.manager_name = IFNULL(name, ''), o.state = 2
        WHERE o.order_id = order_id;
        CALL ACCo_Order_Log(order_id, '배정', '매니저배정', name, user_id, user_name);
    END IF;
    SELECT ok AS result, IF(ok, '배정되었습니다.', '주문이 없습니다.') AS message, IFNULL(order_id, 0) AS order_id;
END //

-- The job log of an order after entry nid (0: all of it).
CREATE PROCEDURE ACCo_Job_Log_Select(IN order_id INT, IN nid INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    SELECT j.nid, j.job, j.memo, j.user_name, DATE_FORMAT(j.reg_dt, '%Y-%m-%d %H:%i:%s') AS reg_dt
    FROM ACCo_Job_Log j WHERE j.order_id = order_id AND j.nid > IFNULL(nid, 0) ORDER BY j.nid;
END //

DELIMITER ;

DELIMITER //

-- Manual assignment from the board (ManagerRepo.ManagerManualAssign): the order gets the manager and state 배정.
CREATE PROCEDURE USP_COMANAGER_MANUAL_ASSIGN(IN MANAGER_ID INT, IN ORDER_ID INT)
BEGIN
    DECLARE v_result BOOLEAN;
    DECLARE v_name VARCHAR(50);
    SELECT m.name INTO v_name FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID;
    SET v_result = v_name IS NOT NULL AND EXISTS (SELECT 1 FROM ACCo_Order o WHERE o.order_id = ORDER_ID);
    IF v_result THEN
        UPDATE ACCo_Order o SET o.manager_id = MANAGER_ID, o.manager_name = v_name, o.state = 2
        WHERE o.order_id = ORDER_ID;
        CALL ACCo_Order_Log(ORDER_ID, '배정', '매니저배정', v_name, 0, '');
    END IF;
    SELECT v_result AS result, IF(v_result, '배정되었습니다.', '주문 또는 매니저 정보가 없습니다.') AS msg;
END //

DELIMITER ;

-- ==========================================================================================
-- Charges and card payments
-- ==========================================================================================

-- The charge settings come from the company's row (ACCo_Company): base_charge for the first
-- base_time minutes, then over_charge for every started over_time minutes; commission and with_holding_tex are
-- the company's manager_commission_rate and with_holding_tex as fractions (0.2, 0.033). start/end are 'HH:mm'.
-- result is false when the company has no base time set.
DELIMITER //

CREATE PROCEDURE ACCo_Order_Charge_Info_Select(IN co_id INT, IN `start` VARCHAR(10), IN `end` VARCHAR(10))
BEGIN
    DECLARE ok BOOLEAN DEFAULT FALSE;
    DECLARE v_total_min, v_over_min, v_over_cnt, v_base_time, v_base_charge, v_over_time, v_over_charge,
            v_total_pay INT DEFAULT 0;
    DECLARE v_rate, v_tex_rate DECIMAL(10,4) DEFAULT 0;

    SELECT IFNULL(MAX(c.base_time), 0), IFNULL(MAX(c.base_charge), 0), IFNULL(MAX(c.over_time), 0),
           IFNULL(MAX(c.over_charge), 0), IFNULL(MAX(CAST(c.manager_commission_rate AS DECIMAL(10,4))), 0),
           IFNULL(MAX(CAST(c.with_holding_tex AS DECIMAL(10,4))), 0)
      INTO v_base_time, v_base_charge, v_over_time, v_over_charge, v_rate, v_tex_rate
      FROM ACCo_Company c WHERE c.co_id = co_id;

    SET ok = v_base_time > 0;
    SET v_total_min = GREATEST(0, IFNULL((TIME_TO_SEC(CAST(`end` AS TIME)) - TIME_TO_SEC(CAST(`start` AS TIME))) DIV 60, 0));
    SET v_over_min = GREATEST(0, v_total_min - v_base_time);
    SET v_over_cnt = IF(v_over_time > 0, CEIL(v_over_min / v_over_time), 0);
    SET v_total_pay = v_base_charge + v_over_cnt * v_over_charge;

    SELECT ok AS result, IF(ok, '', '요금 설정이 없습니다.') AS msg,
           v_total_min AS TotalMinutes, v_over_min AS OverMinute, v_over_cnt AS OverMinuteCont,
           v_total_pay AS TotalPay, v_base_charge AS BasePay, v_over_cnt * v_over_charge AS AddPay,
           FLOOR(v_total_pay * v_rate) AS CommssionPay, FLOOR(v_total_pay * v_tex_rate) AS WithHoldingTex,
           v_base_time AS BaseTime, v_base_charge AS BaseCharge, v_over_time AS OverTime, v_over_charge AS OverCharge,
           v_rate AS commission, v_tex_rate AS with_holding_tex;
END //

-- "완료": the added payment split is stored and the order ends (state 5 종료), with a step row.
CREATE PROCEDURE ACCo_Order_Complete(IN co_id INT, IN order_id INT, IN add_pay_cash INT, IN add_pay_transfer INT,
                                     IN add_pay_card INT, IN add_pay_point INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE ok BOOLEAN DEFAULT FALSE;
    DECLARE v_state INT DEFAULT -1;
    SELECT IFNULL(MAX(o.state), -1) INTO v_state FROM ACCo_Order o WHERE o.order_id = order_id AND o.co_id = co_id;

    IF v_state = -1 THEN
        SELECT ok AS result, '주문 정보가 없습니다.' AS msg;
    ELSEIF v_state = 5 THEN
        SELECT ok AS result, '이미 완료된 건입니다.' AS msg;
    ELSE
        UPDATE ACCo_Order o
           SET o.add_pay_cash = IFNULL(add_pay_cash, 0), o.add_pay_transfer = IFNULL(add_pay_transfer, 0),
               o.add_pay_card = IFNULL(add_pay_card, 0), o.add_pay_point = IFNULL(add_pay_point, 0), o.state = 5
         WHERE o.order_id = order_id;
        INSERT INTO ACCo_Order_Step (order_id, state, step, manager_id, manager_name, user_id, user_name)
        SELECT o.order_id, o.state, '완료', o.manager_id, o.manager_name, IFNULL(user_id, 0), IFNULL(user_name, '')
          FROM ACCo_Order o WHERE o.order_id = order_id;
        SET ok = TRUE;
        SELECT ok AS result, '완료되었습니다.' AS msg;
    END IF;
END //

-- The payment split after a card approval: plus_minus true (the default) for the base amounts (pay_*), false for
-- the added ones (add_pay_*); each call is logged as '결제등록'.
CREATE PROCEDURE ACCo_Order_Payment_Reg(IN order_id INT, IN pay_cash INT, IN pay_transfer INT, IN pay_point INT,
                                        IN pay_card INT, IN user_id INT, IN user_name VARCHAR(50), IN plus_minus BOOLEAN)
BEGIN
    IF IFNULL(plus_minus, TRUE) THEN
        UPDATE ACCo_Order o
           SET o.pay_cash = IFNULL(pay_cash, 0), o.pay_transfer = IFNULL(pay_transfer, 0),
               o.pay_point = IFNULL(pay_point, 0), o.pay_card = IFNULL(pay_card, 0)
         WHERE o.order_id = order_id;
    ELSE
        UPDATE ACCo_Order o
           SET o.add_pay_cash = IFNULL(pay_cash, 0), o.add_pay_transfer = IFNULL(pay_transfer, 0),
               o.add_pay_point = IFNULL(pay_point, 0), o.add_pay_card = IFNULL(pay_card, 0)
         WHERE o.order_id = order_id;
    END IF;
    INSERT INTO ACCo_Order_Payment_Log (co_id, guest_id, order_id, log_type, payment_method, cash, transfer, point,
                                        card, result, user_id, user_name)
    SELECT o.co_id, o.guest_id, o.order_id, '결제등록', IF(IFNULL(plus_minus, TRUE), '기본요금', '추가요금'),
           IFNULL(pay_cash, 0), IFNULL(pay_transfer, 0), IFNULL(pay_point, 0), IFNULL(pay_card, 0), TRUE,
           IFNULL(user_id, 0), IFNULL(user_name, '')
      FROM ACCo_Order o WHERE o.order_id = order_id;
END //

DELIMITER ;


-- ==========================================================================================
-- Care managers: list, registration, deposits, locations
-- ==========================================================================================

-- One manager row as ManagerRepo reads it (GetManagerList, GetManagerCalcList, GetManagerAssignList):
-- the company path of the manager's member company, no branch table (branch 0 / '') and no insurance
-- names (insurance_type is the program's combo index).
CREATE VIEW CO_MANAGER_View AS
SELECT p.co_center_id AS center_id, p.co_center_name AS center_name, p.co_jisa_id AS jisa_id,
       p.co_jisa_name AS jisa_name, p.co_member_id AS member_id, p.co_member_name AS member_name,
       m.co_id, m.manager_id, m.state, m.name, m.tel, m.gender, m.jumin_no, m.address, m.address_detail, m.email,
       m.license_self, m.license_nurse, m.license_nurse_assistant, m.license_social_worker, m.license_care_worker,
       m.license_other, m.insurance_type, '' AS insurance_name, m.insurance_number, m.insurance_start,
       m.insurance_end, m.introduce, m.photo_url, m.id_card_url, m.id_card_face_url, m.my_face_icon_url,
       0 AS branch_id, '' AS branch_name, m.virtual_account_id, m.virtual_account_name,
       m.withdrawal_account_bank, m.withdrawal_account_no, m.withdrawal_account_name, m.mileage, m.reg_dt
FROM CO_MANAGER m
JOIN ACCo_Company_Path p ON p.co_id = m.co_id;

DELIMITER //

-- CENTER_ID/JISA_ID: the manager's center/jisa; CO_ID: the member company (CO_MANAGER.co_id); MEMBER_ID: the
-- manager (as GetManagerScheduleList uses member_id). 0 or 9999 = all (ManagersPage sends 9999 for every
-- company and manager). FIND: part of the name.
CREATE PROCEDURE USP_CO_MANAGER_LIST(IN CENTER_ID INT, IN JISA_ID INT, IN CO_ID INT, IN MEMBER_ID INT,
                                     IN FIND_TYPE VARCHAR(20), IN FIND VARCHAR(100))
BEGIN
    SELECT v.* FROM CO_MANAGER_View v
    WHERE (IFNULL(CENTER_ID, 0) IN (0, 9999) OR v.center_id = CENTER_ID)
      AND (IFNULL(JISA_ID, 0) IN (0, 9999) OR v.jisa_id = JISA_ID)
      AND (IFNULL(CO_ID, 0) IN (0, 9999) OR v.co_id = CO_ID)
      AND (IFNULL(MEMBER_ID, 0) IN (0, 9999) OR v.manager_id = MEMBER_ID)
      AND (IFNULL(FIND, '') = '' OR v.name LIKE CONCAT('%', FIND, '%'))
    ORDER BY v.manager_id;
END //

-- The same list for the settlement screen (ids as in USP_CO_MANAGER_LIST).
CREATE PROCEDURE USP_CO_MANAGER_CALC_LIST(IN CENTER_ID INT, IN JISA_ID INT, IN CO_ID INT, IN MEMBER_ID INT)
BEGIN
    CALL USP_CO_MANAGER_LIST(CENTER_ID, JISA_ID, CO_ID, MEMBER_ID, '', '');
END //

-- Register (MANAGER_ID 0) or update a manager. Empty photo names on an update keep the stored ones.
CREATE PROCEDURE USP_COMANAGER_REG(IN CO_ID INT, IN MANAGER_ID INT, IN STATE INT, IN NAME VARCHAR(50),
    IN TEL VARCHAR(200), IN JUMIN_NO VARCHAR(200), IN GENDER VARCHAR(10), IN ADDRESS VARCHAR(200),
    IN ADDRESS_DETAIL VARCHAR(200), IN LICENSE_SELF BOOLEAN, IN LICENSE_NURSE BOOLEAN,
    IN LICENSE_NURSE_ASSISTANT BOOLEAN, IN LICENSE_SOCIAL_WORKER BOOLEAN, IN LICENSE_CARE_WORKER BOOLEAN,
    IN LICENSE_OTHER VARCHAR(200), IN INSURANCE_TYPE SMALLINT, IN INSURANCE_NUMBER VARCHAR(50),
    IN INSURANCE_START VARCHAR(10), IN INSURANCE_END VARCHAR(10), IN INTRODUCE VARCHAR(2000),
    IN ID_CARD_URL VARCHAR(500), IN ID_CARD_FACE_URL VARCHAR(500), IN MY_FACE_ICON_URL VARCHAR(500),
    IN WD_ACCOUNT_BANK VARCHAR(50), IN WD_ACCOUNT_NO VARCHAR(50), IN WD_ACCOUNT_NAME VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT TRUE;
    IF MANAGER_ID = 0 THEN
        INSERT INTO CO_MANAGER (co_id, state, name, tel, jumin_no, gender, address, address_detail, license_self,
            license_nurse, license_nurse_assistant, license_social_worker, license_care_worker, license_other,
            insurance_type, insurance_number, insurance_start, insurance_end, introduce, id_card_url,
            id_card_face_url, my_face_icon_url, withdrawal_account_bank, withdrawal_account_no, withdrawal_account_name)
        VALUES (CO_ID, STATE, NAME, TEL, JUMIN_NO, GENDER, ADDRESS, ADDRESS_DETAIL, LICENSE_SELF, LICENSE_NURSE,
            LICENSE_NURSE_ASSISTANT, LICENSE_SOCIAL_WORKER, LICENSE_CARE_WORKER, LICENSE_OTHER, INSURANCE_TYPE,
            INSURANCE_NUMBER, INSURANCE_START, INSURANCE_END, INTRODUCE, ID_CARD_URL, ID_CARD_FACE_URL,
            MY_FACE_ICON_URL, WD_ACCOUNT_BANK, WD_ACCOUNT_NO, WD_ACCOUNT_NAME);
        SELECT v_result AS RESULT, '매니저가 등록되었습니다.' AS MESSAGE;
    ELSEIF EXISTS (SELECT 1 FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID) THEN
        UPDATE CO_MANAGER m SET m.co_id = CO_ID, m.state = STATE, m.name = NAME, m.tel = TEL, m.jumin_no = JUMIN_NO,
            m.gender = GENDER, m.address = ADDRESS, m.address_detail = ADDRESS_DETAIL, m.license_self = LICENSE_SELF,
            m.license_nurse = LICENSE_NURSE, m.license_nurse_assistant = LICENSE_NURSE_ASSISTANT,
            m.license_social_worker = LICENSE_SOCIAL_WORKER, m.license_care_worker = LICENSE_CARE_WORKER,
            m.license_other = LICENSE_OTHER, m.insurance_type = INSURANCE_TYPE, m.insurance_number = INSURANCE_NUMBER,
            m.insurance_start = INSURANCE_START, m.insurance_end = INSURANCE_END, m.introduce = INTRODUCE,
            m.id_card_url = IF(ID_CARD_URL = '', m.id_card_url, ID_CARD_URL),
            m.id_card_face_url = IF(ID_CARD_FACE_URL = '', m.id_card_face_url, ID_CARD_FACE_URL),
            m.my_face_icon_url = IF(MY_FACE_ICON_URL = '', m.my_face_icon_url, MY_FACE_ICON_URL),
            m.withdrawal_account_bank = WD_ACCOUNT_BANK, m.withdrawal_account_no = WD_ACCOUNT_NO,
            m.withdrawal_account_name = WD_ACCOUNT_NAME
        WHERE m.manager_id = MANAGER_ID;
        SELECT v_result AS RESULT, '매니저 정보가 수정되었습니다.' AS MESSAGE;
    ELSE
        SET v_result = FALSE;
        SELECT v_result AS RESULT, '매니저 정보가 없습니다.' AS MESSAGE;
    END IF;
END //

CREATE PROCEDURE USP_COMANAGER_STATE_UPDATE(IN MANAGER_ID INT, IN STATE INT, IN CO_UID INT, IN CO_USERNAME VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN;
    SET v_result = EXISTS (SELECT 1 FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID);
    UPDATE CO_MANAGER m SET m.state = STATE WHERE m.manager_id = MANAGER_ID;
    SELECT v_result AS result, IF(v_result, '상태가 변경되었습니다.', '매니저 정보가 없습니다.') AS msg;
END //

-- Issues the manager a virtual account (a local number) if it has none yet.
CREATE PROCEDURE USP_COMANAGER_VIRTAUL_ACCOUNT_UPDATE(IN MANAGER_ID INT, IN CO_UID INT, IN CO_USERNAME VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN DEFAULT FALSE;
    DECLARE v_issued INT;
    SELECT m.virtual_account_id INTO v_issued FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID;
    IF v_issued = 0 THEN
        UPDATE CO_MANAGER m SET m.virtual_account_id = m.manager_id,
            m.virtual_account_name = CONCAT('9100', LPAD(m.manager_id, 8, '0'))
        WHERE m.manager_id = MANAGER_ID;
        SET v_result = TRUE;
        SELECT v_result AS result, CONCAT('가상계좌가 발급되었습니다. ', m.virtual_account_name) AS msg
        FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID;
    ELSE
        SELECT v_result AS result, IF(v_issued IS NULL, '매니저 정보가 없습니다.', '이미 발급된 가상계좌가 있습니다.') AS msg;
    END IF;
END //

CREATE PROCEDURE USP_COMANAGER_WITHDRAWAL_ACCOUNT(IN MANAGER_ID INT, IN WD_ACCOUNT_BANK VARCHAR(50),
    IN WD_ACCOUNT_NO VARCHAR(50), IN WD_ACCOUNT_NAME VARCHAR(50), IN CO_UID INT, IN CO_USERNAME VARCHAR(50))
BEGIN
    DECLARE v_result BOOLEAN;
    SET v_result = EXISTS (SELECT 1 FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID);
    UPDATE CO_MANAGER m SET m.withdrawal_account_bank = WD_ACCOUNT_BANK, m.withdrawal_account_no = WD_ACCOUNT_NO,
        m.withdrawal_account_name = WD_ACCOUNT_NAME
    WHERE m.manager_id = MANAGER_ID;
    SELECT v_result AS result, IF(v_result, '출금계좌가 등록되었습니다.', '매니저 정보가 없습니다.') AS msg;
END //

-- Certified managers (state 1 인증) of a member company (MEMBER_ID, 0 = all) with their order counts:
-- isaccompany = their orders on ACCOMPANY_DT that are not cancelled, stateN_count = their orders in state N.
CREATE PROCEDURE USP_COMANAGER_ASSIGN_LIST(IN MEMBER_ID INT, IN ACCOMPANY_DT VARCHAR(10))
BEGIN
    SELECT v.*,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE o.manager_id = v.manager_id) AS total_count,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE o.manager_id = v.manager_id
                AND o.accompany_dt = IFNULL(ACCOMPANY_DT, '') AND o.state <> 6) AS isaccompany,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE o.manager_id = v.manager_id AND o.state = 2) AS state2_count,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE o.manager_id = v.manager_id AND o.state = 3) AS state3_count,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE o.manager_id = v.manager_id AND o.state = 4) AS state4_count,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE o.manager_id = v.manager_id AND o.state = 5) AS state5_count
    FROM CO_MANAGER_View v
    WHERE v.state = 1 AND (IFNULL(MEMBER_ID, 0) = 0 OR v.co_id = MEMBER_ID)
    ORDER BY v.manager_id;
END //

-- Deposit: TYPE 0 top-up (충전), 1 gift (증정); the amount goes onto mileage and into the money book.
CREATE PROCEDURE USP_COMANAGER_SAVE_MONEY_HISTORY(IN MANAGER_ID INT, IN TYPE INT, IN AMOUNT INT, IN REMARK VARCHAR(500))
BEGIN
    DECLARE v_result BOOLEAN;
    SET v_result = EXISTS (SELECT 1 FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID);
    IF v_result THEN
        UPDATE CO_MANAGER m SET m.mileage = m.mileage + AMOUNT WHERE m.manager_id = MANAGER_ID;
        INSERT INTO CO_MANAGER_SAVE_MONEY (manager_id, type, sub_type, amount, balance, remark)
        SELECT m.manager_id, 40, IF(TYPE = 1, '증정', '충전'), AMOUNT, m.mileage, IFNULL(REMARK, '')
        FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID;
        SELECT v_result AS result, CONCAT(IF(TYPE = 1, '증정', '충전'), ' 완료, 잔액 ', m.mileage) AS msg
        FROM CO_MANAGER m WHERE m.manager_id = MANAGER_ID;
    ELSE
        SELECT v_result AS result, '매니저 정보가 없습니다.' AS msg;
    END IF;
END //

-- Every manager's last reported location (the program keeps those with login_state true).
CREATE PROCEDURE USP_CO_MANAGER_LOCATION_LIST()
BEGIN
    SELECT m.co_id, p.co_center_name AS center_name, p.co_jisa_name AS jisa_name, m.manager_id, m.name, m.gender,
           m.tel, m.login_state, m.lat, m.lng, IFNULL(m.location_dt, m.reg_dt) AS reg_dt
    FROM CO_MANAGER m
    JOIN ACCo_Company_Path p ON p.co_id = m.co_id
    ORDER BY m.manager_id;
END //

DELIMITER ;

-- ==========================================================================================
-- Manager settlement reports
-- ==========================================================================================

-- The figures come from the shared tables: a manager's order counts when it is completed (state 5 종료),
-- on its accompany_dt; per order cost = cost + add_cost (요금), income = final_deposit + add_final_deposit
-- (송금액, what the manager is paid), commission = commission + add_commission, tax = withholding_tex +
-- add_withholding_tex. Money-book entries (CO_MANAGER_SAVE_MONEY) count on their reg_dt.

DELIMITER //

-- A manager's orders in the period (ManagerOrderList). The tab passes its "진행" box as complete and its
-- "완료" box as cancel: complete keeps the orders in progress (2 배정, 3 시작, 4 정산), cancel the completed
-- ones (5 종료); with neither ticked every order of the manager is listed.
CREATE PROCEDURE ACCo_Report_Select2(IN manager_id INT, IN start_dt VARCHAR(10), IN end_dt VARCHAR(10),
                                     IN complete BOOLEAN, IN cancel BOOLEAN)
BEGIN
    SELECT v.* FROM ACCo_Order_View v
    WHERE v.manager_id = manager_id AND v.accompany_dt BETWEEN start_dt AND end_dt
      AND ((NOT IFNULL(complete, FALSE) AND NOT IFNULL(cancel, FALSE))
           OR (complete AND v.state IN (2, 3, 4)) OR (cancel AND v.state = 5))
    ORDER BY v.accompany_dt, v.accompany_time_start, v.order_id;
END //

-- A manager's income by day (ManagerIncomeList). MEMBER_ID carries the manager id, as the tab passes it.
CREATE PROCEDURE USP_REPORT_INCOME_MANAGER(IN MEMBER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10))
BEGIN
    SELECT o.accompany_dt AS dt, COUNT(*) AS cnt, SUM(o.cost + o.add_cost) AS cost,
           SUM(o.final_deposit + o.add_final_deposit) AS receipts
    FROM ACCo_Order o
    WHERE o.manager_id = MEMBER_ID AND o.state = 5 AND o.accompany_dt BETWEEN START_DT AND END_DT
    GROUP BY o.accompany_dt ORDER BY o.accompany_dt;
END //

-- A manager's income by month (ManagerMonthAccount): month_dt 'yyyy-MM'.
CREATE PROCEDURE USP_REPORT_INCOME_MANAGER_MONTH_SALES(IN MANAGER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10))
BEGIN
    SELECT LEFT(o.accompany_dt, 7) AS month_dt, COUNT(*) AS cnt, SUM(o.cost + o.add_cost) AS cost,
           SUM(o.final_deposit + o.add_final_deposit) AS income, SUM(o.commission + o.add_commission) AS commission,
           SUM(o.withholding_tex + o.add_withholding_tex) AS taxpay
    FROM ACCo_Order o
    WHERE o.manager_id = MANAGER_ID AND o.state = 5 AND o.accompany_dt BETWEEN START_DT AND END_DT
    GROUP BY LEFT(o.accompany_dt, 7) ORDER BY month_dt;
END //

-- A manager's completed orders (ManagerCompleteCount), one row per day and order type, in the account-book
-- columns: amount = the count, sub_type = the order type, remark = the order ids, sum_total = the running
-- count over the period.
CREATE PROCEDURE USP_REPORT_COMANAGER_COMPLETE_COUNT(IN MANAGER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10))
BEGIN
    SELECT c.manager_id, '완료' AS type_string, c.cnt AS amount, c.accompany_dt AS amount_dt, 0 AS co_uid,
           c.remark, c.order_type_name AS sub_type,
           SUM(c.cnt) OVER (ORDER BY c.accompany_dt, c.order_type) AS sum_total
    FROM (SELECT v.manager_id, v.accompany_dt, v.order_type, v.order_type_name, COUNT(*) AS cnt,
                 GROUP_CONCAT(CAST(v.order_id AS CHAR) ORDER BY v.order_id) AS remark
          FROM ACCo_Order_View v
          WHERE v.manager_id = MANAGER_ID AND v.state = 5 AND v.accompany_dt BETWEEN START_DT AND END_DT
          GROUP BY v.manager_id, v.accompany_dt, v.order_type, v.order_type_name) c
    ORDER BY c.accompany_dt, c.order_type;
END //

-- The account book (IndividualAccountBook with MANAGER_ID, ManagerAccountBookTab for every manager):
-- every money-book entry, plus an 'Order revenue' (20) entry for each completed order the money book holds
-- no type-20 entry for. OPTION_xx keeps the entries of kind xx (CO_MANAGER_SAVE_MONEY.type); no option
-- set keeps every kind. sum_total = the manager's running total of amount over all his entries up to this
-- one. CO_ID (0 = all) keeps the managers under that company.
CREATE PROCEDURE USP_REPORT_COMANAGER_ACCOUNT_BOOK(IN MANAGER_ID INT, IN START_DT VARCHAR(10), IN END_DT VARCHAR(10),
    IN CO_ID INT, IN OPTION_00 BOOLEAN, IN OPTION_10 BOOLEAN, IN OPTION_20 BOOLEAN, IN OPTION_30 BOOLEAN,
    IN OPTION_40 BOOLEAN, IN OPTION_01 BOOLEAN, IN OPTION_11 BOOLEAN, IN OPTION_21 BOOLEAN, IN OPTION_31 BOOLEAN,
    IN OPTION_41 BOOLEAN)
BEGIN
    DECLARE kinds VARCHAR(40) DEFAULT CONCAT_WS(',', IF(OPTION_00, '0', NULL), IF(OPTION_10, '10', NULL),
        IF(OPTION_20, '20', NULL), IF(OPTION_30, '30', NULL), IF(OPTION_40, '40', NULL), IF(OPTION_01, '1', NULL),
        IF(OPTION_11, '11', NULL), IF(OPTION_21, '21', NULL), IF(OPTION_31, '31', NULL), IF(OPTION_41, '41', NULL));
    SELECT b.manager_id, m.name,
           CASE b.kind WHEN 0 THEN 'Income' WHEN 10 THEN 'Expense' WHEN 20 THEN 'Order revenue'
                WHEN 30 THEN 'Order refund' WHEN 40 THEN 'Top-up' WHEN 1 THEN 'Adjustment'
                WHEN 11 THEN 'Settlement application' WHEN 21 THEN 'Settlement processed'
                WHEN 31 THEN 'Goal revenue' WHEN 41 THEN 'Goal flow' ELSE '' END AS type_string,
           b.amount, b.amount_dt, b.co_uid, b.remark, b.sub_type, b.sum_total,
           IFNULL(o.meeting_address, '') AS meeting, IFNULL(o.meeting_detail, '') AS meeting_detail,
           IFNULL(o.hospital_address, '') AS hospital, IFNULL(o.hospital_detail, '') AS hospital_detail,
           IFNULL(o.cost + o.add_cost, 0) AS cost, IFNULL(o.commission + o.add_commission, 0) AS commission
    FROM (SELECT r.*, SUM(r.amount) OVER (PARTITION BY r.manager_id ORDER BY r.amount_dt, r.nid) AS sum_total
          FROM (SELECT s.manager_id, s.nid, s.type AS kind, s.sub_type, s.amount,
                       DATE_FORMAT(s.reg_dt, '%Y-%m-%d %H:%i:%s') AS amount_dt, s.co_uid, s.remark, s.order_id
                FROM CO_MANAGER_SAVE_MONEY s
                UNION ALL
                SELECT v.manager_id, 0, 20, v.order_type_name, v.final_deposit + v.add_final_deposit,
                       TRIM(CONCAT(v.accompany_dt, ' ', v.accompany_time_end)), v.user_id,
                       CONCAT('오더 ', v.order_id), v.order_id
                FROM ACCo_Order_View v
                WHERE v.state = 5 AND v.manager_id > 0
                  AND NOT EXISTS (SELECT 1 FROM CO_MANAGER_SAVE_MONEY x WHERE x.order_id = v.order_id AND x.type = 20)) r
          WHERE IFNULL(MANAGER_ID, 0) = 0 OR r.manager_id = MANAGER_ID) b
    JOIN CO_MANAGER m ON m.manager_id = b.manager_id
    JOIN ACCo_Company_Path p ON p.co_id = m.co_id
    LEFT JOIN ACCo_Order o ON o.order_id = b.order_id
    WHERE LEFT(b.amount_dt, 10) BETWEEN START_DT AND END_DT
      AND (kinds = '' OR FIND_IN_SET(b.kind, kinds))
      AND (IFNULL(CO_ID, 0) = 0 OR CO_ID IN (p.co_group_id, p.co_center_id, p.co_jisa_id, p.co_member_id))
    ORDER BY b.manager_id, b.amount_dt, b.nid;
END //

DELIMITER ;


-- ==========================================================================================
-- Notices and dashboard counts
-- ==========================================================================================

-- Notices: token is the key the notice pages and NoticeSave/NoticeDelete use; is_delete hides a deleted one.
CREATE TABLE ACCo_Notice (
    nid INT AUTO_INCREMENT PRIMARY KEY,
    token VARCHAR(40) NOT NULL UNIQUE,
    co_id INT NOT NULL DEFAULT 0,
    check_dt DATETIME NULL,
    start_dt DATE NULL,
    end_dt DATE NULL,
    caption VARCHAR(200) NOT NULL DEFAULT '',
    content TEXT NOT NULL,
    user_id INT NOT NULL DEFAULT 0,
    user_name VARCHAR(50) NOT NULL DEFAULT '',
    reg_dt DATETIME NOT NULL DEFAULT NOW(),
    upt_user_name VARCHAR(50) NULL,
    upt_dt DATETIME NULL,
    hit_count INT NOT NULL DEFAULT 0,
    is_delete BOOLEAN NOT NULL DEFAULT FALSE
);

DELIMITER //

-- Ten notices a page, newest first; row_num numbers the notices from the oldest (1), max_page_no is on every row.
CREATE PROCEDURE ACCo_Notice_Select(IN page_no INT, IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE page_size INT DEFAULT 10;
    DECLARE total INT;
    DECLARE skip INT;
    SELECT COUNT(*) INTO total FROM ACCo_Notice n WHERE n.is_delete = FALSE;
    SET skip = (GREATEST(IFNULL(page_no, 1), 1) - 1) * page_size;
    SELECT x.* FROM (
        SELECT n.nid, n.token, n.co_id, IFNULL(DATE_FORMAT(n.check_dt, '%Y-%m-%d %H:%i'), '') AS check_dt,
               IFNULL(DATE_FORMAT(n.start_dt, '%Y-%m-%d'), '') AS start_dt,
               IFNULL(DATE_FORMAT(n.end_dt, '%Y-%m-%d'), '') AS end_dt,
               n.caption, n.content, n.user_name, DATE_FORMAT(n.reg_dt, '%Y-%m-%d %H:%i') AS reg_dt,
               IFNULL(n.upt_user_name, '') AS upt_user_name, IFNULL(DATE_FORMAT(n.upt_dt, '%Y-%m-%d %H:%i'), '') AS upt_dt,
               n.hit_count, ROW_NUMBER() OVER (ORDER BY n.nid) AS row_num,
               (total + page_size - 1) DIV page_size AS max_page_no
        FROM ACCo_Notice n
        WHERE n.is_delete = FALSE
    ) x
    ORDER BY x.nid DESC
    LIMIT skip, page_size;
END //

-- Parameters in the order SQLRepo.NoticeSave sends them. An empty or NULL token registers a new notice;
-- otherwise the notice with that token is changed (result false when there is none). is_checked sets the
-- confirmation date (check_dt) to now, so readers are told again.
CREATE PROCEDURE ACCo_Notice_Save(IN token VARCHAR(40), IN is_checked BOOLEAN, IN start_dt VARCHAR(20),
                                  IN end_dt VARCHAR(20), IN caption VARCHAR(200), IN content TEXT,
                                  IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE result BOOLEAN DEFAULT TRUE;
    DECLARE msg VARCHAR(100) DEFAULT '저장완료';
    IF IFNULL(token, '') = '' THEN
        INSERT INTO ACCo_Notice (token, co_id, check_dt, start_dt, end_dt, caption, content, user_id, user_name)
        VALUES (REPLACE(UUID(), '-', ''), IFNULL((SELECT u.co_id FROM AC_AppCo_User u WHERE u.user_id = user_id), 0),
                IF(is_checked, NOW(), NULL), NULLIF(start_dt, ''), NULLIF(end_dt, ''),
                IFNULL(caption, ''), IFNULL(content, ''), IFNULL(user_id, 0), IFNULL(user_name, ''));
    ELSEIF NOT EXISTS (SELECT 1 FROM ACCo_Notice n WHERE n.token = token AND n.is_delete = FALSE) THEN
        SET result = FALSE;
        SET msg = '공지사항이 없습니다.';
    ELSE
        UPDATE ACCo_Notice n
        SET n.check_dt = IF(is_checked, NOW(), n.check_dt),
            n.start_dt = NULLIF(start_dt, ''), n.end_dt = NULLIF(end_dt, ''),
            n.caption = IFNULL(caption, ''), n.content = IFNULL(content, ''),
            n.upt_user_name = IFNULL(user_name, ''), n.upt_dt = NOW()
        WHERE n.token = token;
    END IF;
    SELECT result AS result, msg AS msg;
END //

CREATE PROCEDURE ACCo_Notice_Delete(IN token VARCHAR(40), IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    DECLARE result BOOLEAN DEFAULT TRUE;
    DECLARE msg VARCHAR(100) DEFAULT '삭제완료';
    IF NOT EXISTS (SELECT 1 FROM ACCo_Notice n WHERE n.token = token AND n.is_delete = FALSE) THEN
        SET result = FALSE;
        SET msg = '공지사항이 없습니다.';
    ELSE
        UPDATE ACCo_Notice n SET n.is_delete = TRUE, n.upt_user_name = IFNULL(user_name, ''), n.upt_dt = NOW()
        WHERE n.token = token;
    END IF;
    SELECT result AS result, msg AS msg;
END //

-- Dashboard: the seven days up to dt (text 'yyyy-MM-dd'; today when dt is NULL; other text raises an error), oldest
-- first. date0 is the day; dateN counts the orders that entered state N (ACCo_Order.dateN) that day.
CREATE PROCEDURE ACCo_Order_Select_State_Count(IN dt VARCHAR(20))
BEGIN
    DECLARE last_day DATE DEFAULT IFNULL(DATE(dt), CURDATE());
    SELECT DATE_FORMAT(k.day, '%Y-%m-%d') AS date0,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE DATE(o.date1) = k.day) AS date1,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE DATE(o.date2) = k.day) AS date2,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE DATE(o.date3) = k.day) AS date3,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE DATE(o.date4) = k.day) AS date4,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE DATE(o.date5) = k.day) AS date5,
           (SELECT COUNT(*) FROM ACCo_Order o WHERE DATE(o.date6) = k.day) AS date6
    FROM (SELECT last_day - INTERVAL w.n DAY AS day
          FROM (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3
                UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6) w) k
    ORDER BY k.day;
END //

-- Dashboard: guests and managers registered on each of the seven days up to dt (as above), oldest first.
CREATE PROCEDURE ACCo_Order_Count_Reg(IN dt VARCHAR(20))
BEGIN
    DECLARE last_day DATE DEFAULT IFNULL(DATE(dt), CURDATE());
    SELECT DATE_FORMAT(k.day, '%Y-%m-%d') AS date0,
           (SELECT COUNT(*) FROM Guest g WHERE DATE(g.reg_dt) = k.day) AS guestCnt,
           (SELECT COUNT(*) FROM CO_MANAGER m WHERE DATE(m.reg_dt) = k.day) AS managerCnt
    FROM (SELECT last_day - INTERVAL w.n DAY AS day
          FROM (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3
                UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6) w) k
    ORDER BY k.day;
END //

-- Dashboard totals: all guests and all managers.
CREATE PROCEDURE ACCo_Guest_Count_Select(IN user_id INT, IN user_name VARCHAR(50))
BEGIN
    SELECT (SELECT COUNT(*) FROM Guest g) AS guestCount, (SELECT COUNT(*) FROM CO_MANAGER m) AS managerCount;
END //

DELIMITER ;


-- ==========================================================================================
-- Phone link: dialled numbers
-- ==========================================================================================

