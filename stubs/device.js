// Stand-in face device (Pensees or MegVii) for trying the service without real hardware.
// It is not the vendors' firmware: it connects to the listener, sends one recognition record
// per person id stamped with the current time in that vendor's format, prints every message it
// receives (the replies and the time pushes) and stays connected until stopped.
// Usage: node --experimental-websocket stubs/device.js pensees|megvii PORT SN PERSONID...
const [vendor, port, sn, ...personIds] = process.argv.slice(2);
if (!['pensees', 'megvii'].includes(vendor) || !port || !sn) {
  console.error('usage: node --experimental-websocket stubs/device.js pensees|megvii PORT SN PERSONID...');
  process.exit(2);
}

function record(personId) {
  const now = new Date();
  if (vendor === 'megvii')
    return { type: 'recognize', deviceId: sn, userId: personId, timestamp: Math.floor(now.getTime() / 1000) };
  const pad = (n) => String(n).padStart(2, '0');
  const time = `${now.getFullYear()}-${pad(now.getMonth() + 1)}-${pad(now.getDate())} ` +
    `${pad(now.getHours())}:${pad(now.getMinutes())}:${pad(now.getSeconds())}`;
  return { cmd: 'face', sn, personId, time };
}

const ws = new WebSocket(`ws://127.0.0.1:${port}/`);
ws.onopen = () => {
  for (const personId of personIds) ws.send(JSON.stringify(record(personId)));
};
ws.onmessage = (e) => console.log(e.data);
ws.onerror = () => { console.error(`cannot connect to port ${port}`); process.exit(1); };
ws.onclose = () => process.exit(0);
